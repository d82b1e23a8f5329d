/*
 * Waits between attempts, blocking or asynchronously with cancellation, and Create returns another
 * IBackoffStrategy.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Common.Utils.Policy
{
    public interface IBackoffStrategy
    {
        IBackoffStrategy Create();

        void Wait();

        Task WaitAsync(CancellationToken cancellationToken);
    }
}

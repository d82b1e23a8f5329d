/*
 * Creates a delay task for a wait time and a cancellation token, so code that waits can be given a
 * substitute.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Common.Utils.Adapters.Threading
{
    public interface IDelayFactory
    {
        Task CreateDelay(System.TimeSpan waitTime, CancellationToken cancellationToken);
    }
}

/*
 * Starts a watch for one configuration, returning a Task and taking a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Modules {
    public interface IWatchFactory<T> {
        Task Create(T configuration, CancellationToken cancellationToken);
    }
}

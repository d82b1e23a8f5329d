/*
 * Disposable discovery contract: Start, Stop, Pause and Resume, a one-off Discover, a direct
 * DiscoverAsync, and a completion event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Discovery
{
    public interface IDiscovery : IDisposable
    {
        event EventHandler<DiscoveryCompletedEventArgs> DiscoveryCompleted;

        void Pause();

        void Resume();

        void Start();

        void Stop();

        void Discover();

        Task<IDevice> DiscoverAsync(CancellationToken cancellationToken);
    }
}

/*
 * Disposable manager of watches keyed by configuration T. UpdateWatches takes the new
 * configuration collection, and Watches exposes the current records. Events report watches being
 * added, removed or failing, and Shutdown is separate from Dispose.
 */
using System;

namespace Ralnovex.Agent.Framework.Modules {
    public interface IWatchManager<T> : IDisposable where T : class {
        event EventHandler<WatchManagerEventArgs<T>> WatchError;
        event EventHandler<WatchManagerEventArgs<T>> WatchRemoved;
        event EventHandler<WatchManagerEventArgs<T>> WatchAdded;

        System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair
            <T, WatchRecord<T>>> Watches { get; }

        void UpdateWatches(System.Collections.Generic.ICollection<T> configuration);
        void Shutdown();
    }
}

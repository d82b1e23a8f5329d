/*
 * Event data naming the watch configuration that was added, removed or faulted; null is rejected.
 */
using System;

namespace Ralnovex.Agent.Framework.Modules {
    public sealed class WatchManagerEventArgs<T> : EventArgs where T : class {
        internal WatchManagerEventArgs(T configuration) {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public T Configuration { get; }
    }
}

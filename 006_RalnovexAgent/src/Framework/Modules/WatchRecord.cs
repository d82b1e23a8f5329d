using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Modules {
    /// <summary>
    /// Pairs a watch configuration with its continuation task and the cancellation source that
    /// stops it, and owns that source.
    /// </summary>
    public sealed class WatchRecord<T> : IDisposable where T : class {
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly T configuration;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="WatchRecord{T}"/> watch.
        /// </summary>
        /// <param name="configuration">A watch configuration.</param>
        /// <param name="watch">A watch worker task.</param>
        /// <param name="cancellationTokenSource">A worker cancellation token source.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="configuration"/>,
        /// <paramref name="watch"/>, or
        /// <paramref name="cancellationTokenSource"/> is null.
        /// </exception>
        public WatchRecord(T configuration, Task watch, CancellationTokenSource cancellationTokenSource) {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            Watch = watch ?? throw new ArgumentNullException(nameof(watch));
            this.cancellationTokenSource = cancellationTokenSource ?? throw new ArgumentNullException(nameof(cancellationTokenSource));
        }

        /// <summary>
        /// Gets the watch configuration.
        /// </summary>
        /// <exception cref="ObjectDisposedException">This instance has been disposed.</exception>
        public T Configuration {
            // Configuration and CancellationTokenSource throw once the record is disposed, so
            // callers must not keep a record after its watch has stopped.
            get {
                CheckDisposed();
                return configuration;
            }
        }

        /// <summary>
        /// Gets the worker cancellation token source.
        /// </summary>
        /// <exception cref="ObjectDisposedException">This instance has been disposed.</exception>
        public CancellationTokenSource CancellationTokenSource {
            get {
                CheckDisposed();
                return cancellationTokenSource;
            }
        }

        /// <summary>
        /// Gets the worker continuation task.
        /// </summary>
        public Task Watch { get; }

        private void CheckDisposed() {
            if (disposed) {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        private void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    // Only the token source is disposed; the task belongs to the scheduler and is
                    // not disposed.
                    cancellationTokenSource.Dispose();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Disposes of this instance and frees associated resources.
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }
    }
}

/*
 * Keeps a set of running watch tasks in step with a configuration list, keyed by the given
 * equality comparer. UpdateWatches first cancels and waits for every watch whose configuration
 * left the list, then starts one watch per new configuration through the factory. Each watch gets
 * a token linked to the manager's token. Each watch's continuation removes and disposes its record
 * when the watch ends, and raises WatchError if it faulted. All three paths lock on the watches
 * dictionary.
 */
using Ralnovex.Agent.Framework.Modules.Messages;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Modules {
    public sealed class WatchManager<T> : IWatchManager<T> where T : class {
        private readonly CancellationToken cancellationToken;
        private readonly IEqualityComparer<T> equalityComparer;
        private readonly IWatchFactory<T> factory;
        private readonly Dictionary<T, WatchRecord<T>> watches;
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private bool disposed;

        public IEnumerable<KeyValuePair<T, WatchRecord<T>>> Watches => watches;

        public event EventHandler<WatchManagerEventArgs<T>> WatchError;
        public event EventHandler<WatchManagerEventArgs<T>> WatchRemoved;
        public event EventHandler<WatchManagerEventArgs<T>> WatchAdded;

        private void OnWatchError(WatchManagerEventArgs<T> e) {
            WatchError?.Invoke(this, e);
        }

        private void OnWatchStarted(WatchManagerEventArgs<T> e) {
            WatchAdded?.Invoke(this, e);
        }

        private void OnWatchStopped(WatchManagerEventArgs<T> e) {
            WatchRemoved?.Invoke(this, e);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WatchManager{T}"/>
        /// with a default equality comparer for <see cref="T"/>.
        /// </summary>
        /// <param name="factory">A watch factory.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <exception cref="ArgumentNullException"><paramref name="factory"/> is null.</exception>
        public WatchManager(IWatchFactory<T> factory, CancellationToken cancellationToken)
            : this(factory, EqualityComparer<T>.Default, cancellationToken) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WatchManager{T}"/>.
        /// </summary>
        /// <param name="factory">A watch factory.</param>
        /// <param name="equalityComparer">An equality comparer.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="factory"/> or <paramref name="equalityComparer"/> are null.
        /// </exception>
        public WatchManager(
            IWatchFactory<T> factory,
            IEqualityComparer<T> equalityComparer,
            CancellationToken cancellationToken
        ) {
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
            // Linked into every watch token, so cancelling it ends all watches; records go only as
            // each continuation runs.
            this.cancellationToken = cancellationToken;
            this.equalityComparer = equalityComparer ?? throw new ArgumentNullException(nameof(equalityComparer));
            watches = new Dictionary<T, WatchRecord<T>>(this.equalityComparer);
        }

        /// <summary>
        /// Disposes of this instance and frees associated resources.
        /// </summary>
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Updates the running watches based on the specified configuration.
        /// </summary>
        /// <param name="configuration">A watch configuration collection.</param>
        /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is null.</exception>
        public void UpdateWatches(ICollection<T> configuration) {
            CheckDisposed();
            // Null entries are dropped; a null collection makes Where throw ArgumentNullException.
            var configurationList = configuration.Where(config => config != null).ToList();

            log.Debug("Updating watches");

            // StopWatches returns only after the removed watches' continuations have deleted their
            // records, so StartWatches compares against the survivors only.
            StopWatches(configurationList);
            StartWatches(configurationList);

            log.Debug("Updated watches");
        }

        /// <summary>
        /// Stops all watches in preparation of shutdown.
        /// </summary>
        public void Shutdown() {
            log.Debug("Stopping watches");

            // An empty collection makes every key count as removed, so all watches are cancelled
            // and awaited. The manager is not disposed and can be updated again.
            StopWatches(WatchConfigurationCollection<T>.Empty);

            log.Debug("Stopped watches");
        }

        private void CheckDisposed() {
            if (disposed) {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        private void StartWatches(IEnumerable<T> configuration) {
            ConcurrentDictionary<T, WatchRecord<T>> records;

            lock (watches) {
                records = new ConcurrentDictionary<T, WatchRecord<T>>();

                // Example: with {A, B} running, a new list {B, C} leaves {B} after stopping, so
                // only C starts. Except also drops duplicates, so a repeated configuration starts
                // once.
                var addedWatches = configuration.Except(watches.Keys, equalityComparer);
                // A continuation that fires on another thread before this block ends waits on the
                // lock until the records are added, so it still finds its record.
                Parallel.ForEach(addedWatches, watchConfiguration => {
                    log.InfoFormat("Starting watch: {0}", watchConfiguration);
                    var watchCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, CancellationToken.None);
                    var watch = factory.Create(watchConfiguration, watchCancellationSource.Token);
                    var watchContinuation = watch.ContinueWith(parent => {
                        WatchStopped(watchConfiguration, parent);
                    }, CancellationToken.None);
                    var record = new WatchRecord<T>(watchConfiguration, watchContinuation, watchCancellationSource);
                    // A concurrent dictionary, because the parallel body runs on several threads;
                    // entries move into watches only after all have started.
                    records.TryAdd(watchConfiguration, record);

                    OnWatchStarted(new WatchManagerEventArgs<T>(watchConfiguration));
                });

                foreach (var record in records) {
                    watches.Add(record.Key, record.Value);
                }
            }
        }

        private void StopWatches(IEnumerable<T> configuration) {
            IList<WatchRecord<T>> records;

            lock (watches) {
                records = watches.Keys
                    .Except(configuration, equalityComparer)
                    .Select(key => watches[key])
                    .ToList();

                Parallel.ForEach(records, record => {
                    log.DebugFormat("Stopping watch: {0}", record.Configuration);
                    record.CancellationTokenSource.Cancel();

                    OnWatchStopped(new WatchManagerEventArgs<T>(record.Configuration));
                });
            }

            // Waits outside the lock, because each continuation must take the lock to remove its
            // record.
            Task.WaitAll(records.Select(record => record.Watch).ToArray());
        }

        private void WatchStopped(T configuration, Task parent) {
            lock (watches) {
                // Records are disposed only here and under the same lock, so StopWatches never
                // cancels a disposed source.
                if (watches.TryGetValue(configuration, out var record)) {
                    record.Dispose();
                    watches.Remove(configuration);

                    log.DebugFormat("Watch stopped: {0}", configuration);
                }
            }

            // Cancellation alone does not raise WatchError; only a faulted watch task does.
            if (parent.IsFaulted) {
                log.Error("Watch caused an unexpected exception.", parent.Exception);
                OnWatchError(new WatchManagerEventArgs<T>(configuration));
            }
        }

        private void Dispose(bool disposing) {
            if (!disposed) {
                log.Debug("Disposing WatchManager");

                // Running watches are not stopped here; Shutdown does that.
                if (disposing) {
                    (factory as IDisposable)?.Dispose();
                }

                disposed = true;

                log.Debug("Disposed WatchManager");
            }
        }
    }
}

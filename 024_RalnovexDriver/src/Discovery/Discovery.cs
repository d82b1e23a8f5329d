/*
 * Base class that runs a repeating discovery loop on a long-running task. Start launches the loop,
 * which runs the OnDiscoveryStartedAsync hook once. Each pass then waits on runEvent, which Pause
 * clears and Resume sets, runs one discovery, and delays for an hour. On cancellation the loop
 * runs OnDiscoveryStoppedAsync. Every discovery pass, including the one-off Discover, goes through
 * PerformDiscoveryAsync. That method holds a one-slot semaphore, calls the derived DiscoverAsync,
 * and raises DiscoveryCompleted with the device, or with a null model on failure. Start, Stop,
 * Pause and Resume lock startLock and check the started and paused flags, so repeated calls do
 * nothing.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Tasks;
using log4net;

namespace Ralnovex.Driver.Discovery
{
    public abstract class Discovery : IDiscovery
    {
        /// <summary>
        /// Static and resolved to the declaring base type, so every subclass logs under Discovery.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly TimeSpan discoveryInterval = TimeSpan.FromHours(1);
        private readonly string name;
        /// <summary>
        /// Guards started, paused, discoverCts, discoverTask and runEvent against concurrent Start,
        /// Stop, Pause and Resume calls.
        /// </summary>
        private readonly object startLock;
        private CancellationTokenSource discoverCts;
        private Task discoverTask;
        private bool disposed;
        /// <summary>
        /// Created as set in Start, so the first pass runs at once. It is null again after Stop.
        /// </summary>
        private AsyncManualResetEvent runEvent;
        private bool paused;
        private bool started;
        /// <summary>
        /// Having a single slot means a loop pass and a Discover call never run DiscoverAsync at
        /// the same time.
        /// </summary>
        private readonly SemaphoreSlim lockSlim = new SemaphoreSlim(1, 1);

        protected Discovery(string name)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name));
            this.startLock = new object();
        }

        #region IDiscovery Members

        Task<IDevice> IDiscovery.DiscoverAsync(CancellationToken cancellationToken)
        {
            // Calls the derived DiscoverAsync directly, without the semaphore and without raising
            // DiscoveryCompleted.
            return DiscoverAsync(cancellationToken);
        }

        void IDiscovery.Pause()
        {
            if (disposed)
                throw new ObjectDisposedException("Discovery");

            lock (startLock)
            {
                if (!started) return;

                if (paused) return;

                log.InfoFormat("Discovery pausing for '{0}'", name);
                // Once reset, the loop blocks at its next WaitAsync. A pass already running still
                // completes.
                runEvent.Reset();
                paused = true;
                log.InfoFormat("Discovery paused for '{0}'", name);
            }
        }

        void IDiscovery.Resume()
        {
            if (disposed)
                throw new ObjectDisposedException("Discovery");

            lock (startLock)
            {
                if (!started) return;

                if (!paused) return;

                log.InfoFormat("Discovery resuming for '{0}'", name);
                runEvent.Set();
                paused = false;
                log.InfoFormat("Discovery resumed for '{0}'", name);
            }
        }

        void IDiscovery.Start()
        {
            if (disposed)
                throw new ObjectDisposedException("Discovery");

            lock (startLock)
            {
                if (started)
                    return;

                log.InfoFormat("Discovery starting for '{0}'", name);
                discoverCts = new CancellationTokenSource();
                runEvent = new AsyncManualResetEvent(true);
                // StartNew with an async lambda yields a Task<Task>. Unwrap gives a task that
                // finishes only when the whole loop, including OnDiscoveryStoppedAsync, has
                // finished.
                discoverTask = Task.Factory.StartNew(async () => await DiscoverInternalAsync(discoverCts.Token),
                    discoverCts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();
                paused = false;
                started = true;
            }
        }

        void IDiscovery.Stop()
        {
            if (disposed)
                throw new ObjectDisposedException("Discovery");

            lock (startLock)
            {
                if (!started)
                    return;

                log.InfoFormat("Discovery stopping for '{0}'", name);

                try
                {
                    discoverCts.Cancel();
                    // Blocks the caller while holding startLock. If the loop ended with an
                    // exception, Wait rethrows it wrapped in an AggregateException, and the
                    // finally block still resets the state.
                    discoverTask.Wait();
                }
                finally
                {
                    // Clearing these lets a later Start create a fresh token source, event and
                    // task.
                    discoverTask = null;
                    runEvent = null;
                    paused = false;
                    started = false;
                }
            }
        }

        #endregion

        /// <inheritdoc/>
        public async void Discover()
        {
            // Runs a single pass outside the loop. Being async void, it returns at the first
            // await, so callers see the outcome only through DiscoveryCompleted.
            log.InfoFormat("Discovery devices for '{0}'", name);
            var stopwatch = Stopwatch.StartNew();
            // discoverCts is only created by Start; a call made before any Start cannot be
            // cancelled.
            await PerformDiscoveryAsync(discoverCts?.Token ?? CancellationToken.None);
            stopwatch.Stop();
            log.InfoFormat("Discovery devices completed for '{0}' in {1}", name, stopwatch.Elapsed);
        }

        private async Task PerformDiscoveryAsync(CancellationToken cancellationToken)
        {
            // Acquired before the try so that Release runs only after a successful wait. A
            // cancellation while waiting surfaces to the caller.
            await lockSlim.WaitAsync(cancellationToken);

            try
            {
                IDevice model = await DiscoverAsync(cancellationToken);
                OnDiscoveryCompleted(model);
            }
            catch (OperationCanceledException ex)
            {
                // A cancellation this token did not request is treated as a failure. A requested
                // one stays silent and raises no event.
                if (!cancellationToken.IsCancellationRequested)
                {
                    log.WarnFormat("Discovery failed for: '{0}'. Will retry in {1}:\n{2}", name, discoveryInterval, ex);
                    // Failures raise the event with a null Model, so handlers must allow for null.
                    OnDiscoveryCompleted();
                }
            }
            catch (Exception ex)
            {
                log.WarnFormat("Discovery failed for: '{0}'. Will retry in {1}:\n{2}", name, discoveryInterval, ex);
                OnDiscoveryCompleted();
            }
            finally
            {
                lockSlim.Release();
            }
        }

        private async Task DiscoverInternalAsync(CancellationToken cancellationToken)
        {
            // Exceptions from this startup hook are logged and swallowed, so the loop starts
            // regardless.
            await DiscoveryStartedAsync(cancellationToken);

            while (!cancellationToken.IsCancellationRequested)
            {
                await runEvent.WaitAsync(cancellationToken);

                log.InfoFormat("Discovering devices for: '{0}'", name);
                var stopwatch = Stopwatch.StartNew();
                await PerformDiscoveryAsync(cancellationToken);
                stopwatch.Stop();
                log.InfoFormat("Discovering devices completed for: '{0}' in {1}", name, stopwatch.Elapsed);

                // A delay cancelled by Stop is swallowed. The while condition then ends the loop
                // and the stop hook still runs.
                if (!cancellationToken.IsCancellationRequested)
                    try
                    {
                        await Task.Delay(discoveryInterval, cancellationToken);
                    }
                    catch (OperationCanceledException) { }
            }

            await DiscoveryStoppedAsync();
        }

        private async Task DiscoveryStartedAsync(CancellationToken cancellationToken)
        {
            try
            {
                log.InfoFormat("Discovery started for: '{0}'", name);
                await OnDiscoveryStartedAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // A cancellation requested by Stop during startup is silent. Any other
                // cancellation is logged as an error.
                if (!cancellationToken.IsCancellationRequested)
                    log.ErrorFormat("Unhandled cancellation for '{0}' in OnDiscoveryStartedAsync", name);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Unhandled exception for '{0}' in OnDiscoveryStartedAsync:\n{1}", name, ex);
            }
        }

        private async Task DiscoveryStoppedAsync()
        {
            try
            {
                log.InfoFormat("Discovery stopped for: '{0}'", name);
                await OnDiscoveryStoppedAsync();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Unhandled exception for '{0}' int OnDiscoveryStoppedAsync:\n{1}", name, ex);
            }
        }

        /// <summary>
        /// Overridable start and stop hooks, both doing nothing by default.
        /// </summary>
        protected virtual Task OnDiscoveryStartedAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnDiscoveryStoppedAsync()
        {
            return Task.CompletedTask;
        }

        public event EventHandler<DiscoveryCompletedEventArgs> DiscoveryCompleted;

        private void OnDiscoveryCompleted(IDevice model = null)
        {
            var args = new DiscoveryCompletedEventArgs(model);
            // Handlers run synchronously on the discovery thread while the semaphore is still
            // held.
            DiscoveryCompleted?.Invoke(this, args);
        }

        /// <summary>
        /// The derived class's actual discovery. The device it returns becomes the event's Model.
        /// </summary>
        protected abstract Task<IDevice> DiscoverAsync(CancellationToken cancellationToken);

        #region IDisposable Members

        public virtual void Dispose()
        {
            if (disposed)
                return;
            
            // Disposes only the token source and sets the flag, after which the IDiscovery methods
            // throw. A second call does nothing.
            discoverCts?.Dispose();

            disposed = true;
        }

        #endregion
    }
    
    /// <summary>
    /// Event data carrying the discovered device, or null after a failed pass. Its constructor is
    /// internal.
    /// </summary>
    public sealed class DiscoveryCompletedEventArgs : EventArgs
    {
        internal DiscoveryCompletedEventArgs(IDevice model)
        {
            Model = model;
        }

        public IDevice Model { get; }
    }
}

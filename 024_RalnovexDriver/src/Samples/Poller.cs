/*
 * Subclasses supply OnPollAsync and the missed/timeout hooks; the base class runs them on a loop
 * thread started by Start and ended by Stop. The loop claims a free slot, then blocks on the
 * shared queue for an item, and hands that item to a thread-pool task that checks for a missed
 * poll, runs the poll under a per-item timeout, and frees the slot when done. Start and Stop share
 * a lock and the pollTask field, so the poller can be started again after a stop. Stop returns
 * only after every started poll and OnPollerStoppedAsync have finished. OnSamplesCollected drops
 * null samples and raises no event for an empty result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// Takes the scheduler's poll items off the queue and polls them, at most maxTasks at once. A
    /// poll has its item's interval to finish, after which IsTimedOut is set, its token is cancelled
    /// and, if the poll ends in that cancellation, OnPollTimeoutAsync runs; an item taken off the queue when the next poll of its target is
    /// already due is not polled: OnPollMissedAsync runs instead. Samples go out through
    /// SamplesCollected.
    /// </summary>
    public abstract class Poller<T> : IPoller, ISampleSource
    {
        /// <summary>
        /// A static field in a generic class, so each closed Poller&lt;T&gt; has its own logger,
        /// named after the declaring type.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string name;
        private readonly int maxTasks;
        /// <summary>
        /// The poller only takes items from this queue; Dispose and Stop leave the queue itself
        /// alone.
        /// </summary>
        private readonly BlockingCollection<PollItem<T>> queue;
        /// <summary>
        /// Serialises Start and Stop; a non-null pollTask means the loop is running.
        /// </summary>
        private readonly object startLock = new object();
        /// <summary>
        /// A new source is created on each Start and disposed by Stop once the loop has ended.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private Task pollTask;
        private bool disposed;

        protected Poller(string name, int maxTasks, BlockingCollection<PollItem<T>> queue)
        {
            // The semaphore below gets maxTasks slots, and with none the loop could never take an
            // item.
            if (maxTasks < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxTasks), maxTasks, "Must be at least 1.");
            }

            this.name = name;
            this.maxTasks = maxTasks;
            this.queue = queue ?? throw new ArgumentNullException(nameof(queue));
        }

        public event EventHandler<SamplesCollectedEventArgs> SamplesCollected;

        public void Start()
        {
            lock (startLock)
            {
                // A second Start while running does nothing.
                if (pollTask != null)
                {
                    return;
                }

                log.InfoFormat("Starting poller for '{0}'", name);
                cancellationTokenSource = new CancellationTokenSource();
                var token = cancellationTokenSource.Token;
                // LongRunning gives the loop its own thread, because queue.Take blocks it; Unwrap
                // makes pollTask finish when the whole async loop ends rather than at its first
                // await.
                pollTask = Task.Factory.StartNew(() => PollAsync(token), TaskCreationOptions.LongRunning).Unwrap();
            }
        }

        public void Stop()
        {
            lock (startLock)
            {
                if (pollTask == null)
                {
                    return;
                }

                log.InfoFormat("Stopping poller for '{0}'", name);
                cancellationTokenSource.Cancel();
                // Blocks the caller, while it holds the lock, until the loop has drained its
                // running polls and run OnPollerStoppedAsync, so a concurrent Start waits as well.
                pollTask.Wait();
                // Cleared so a later Start builds a fresh token source and loop.
                pollTask = null;
                cancellationTokenSource.Dispose();
                log.InfoFormat("Poller stopped for '{0}'", name);
            }
        }

        public virtual void Dispose()
        {
            if (disposed)
            {
                return;
            }

            // Stop first, so a disposed poller never has a loop left running.
            Stop();
            disposed = true;
        }

        protected abstract Task OnPollAsync(PollItem<T> item, CancellationToken cancellationToken);

        protected abstract Task OnPollMissedAsync(PollItem<T> item, CancellationToken cancellationToken);

        protected abstract Task OnPollTimeoutAsync(PollItem<T> item, CancellationToken cancellationToken);

        protected virtual Task OnPollerStartedAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        protected virtual Task OnPollerStoppedAsync() => Task.CompletedTask;

        protected void OnSamplesCollected(IEnumerable<Sample> samples)
        {
            // A null sequence, or one that holds only nulls, raises no event.
            var list = samples?.Where(sample => sample != null).ToList();
            if (list != null && list.Count > 0)
            {
                OnSamplesCollected(new SamplesCollectedEventArgs { Samples = list });
            }
        }

        protected void OnSamplesCollected(SamplesCollectedEventArgs e)
        {
            // Handlers run synchronously on whichever thread calls this.
            SamplesCollected?.Invoke(this, e);
        }

        private async Task PollAsync(CancellationToken cancellationToken)
        {
            try
            {
                // A failure other than cancellation is logged and polling still begins; a
                // cancellation ends PollAsync before any item is taken.
                await OnPollerStartedAsync(cancellationToken);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                log.Error($"Poller '{name}' could not start.", ex);
            }

            // Holds the poll tasks so they can be awaited at shutdown; finished ones are pruned on
            // each pass.
            var running = new List<Task>();
            using (var slots = new SemaphoreSlim(maxTasks, maxTasks))
            {
                try
                {
                    while (true)
                    {
                        // A slot is claimed before an item is taken, so while every slot is busy
                        // the items stay in the queue.
                        await slots.WaitAsync(cancellationToken);
                        PollItem<T> item;
                        try
                        {
                            item = queue.Take(cancellationToken);
                        }
                        catch
                        {
                            // Nothing was taken, so the slot goes back before the exception leaves
                            // the loop.
                            slots.Release();
                            throw;
                        }

                        running.RemoveAll(task => task.IsCompleted);
                        // Each poll runs on the thread pool; the finally returns its slot however
                        // the poll ends.
                        running.Add(Task.Run(async () =>
                        {
                            try
                            {
                                await PollItemAsync(item, cancellationToken);
                            }
                            finally
                            {
                                slots.Release();
                            }
                        }));
                    }
                }
                catch (OperationCanceledException)
                {
                }

                // Inside the using block so that no poll releases a slot on a disposed semaphore;
                // the loop finishes only after every started poll.
                await Task.WhenAll(running);
            }

            try
            {
                // Runs after all polls have ended; its errors are only logged.
                await OnPollerStoppedAsync();
            }
            catch (Exception ex)
            {
                log.Error($"Poller '{name}' did not stop cleanly.", ex);
            }
        }

        private async Task PollItemAsync(PollItem<T> item, CancellationToken cancellationToken)
        {
            try
            {
                // Checked when the poll starts, not when it was queued: with a 60 s interval and
                // NextPoll at 10:01:00, the item counts as missed from 10:02:00 on.
                if (item.IsMissed)
                {
                    log.WarnFormat("Poller '{0}' missed {1}", name, item);
                    await OnPollMissedAsync(item, cancellationToken);
                    return;
                }

                // The poll's token ends on a stop or once Interval has passed; IsTimedOut stays
                // false when the stop came first, so a stop is not handled as a timeout.
                using (var timeout = new CancellationTokenSource())
                using (var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token))
                using (timeout.Token.Register(() => item.IsTimedOut = !cancellationToken.IsCancellationRequested))
                {
                    // Registered after the linked source, so it runs first: IsTimedOut is set
                    // before the poll sees its token cancelled, and the poll can tell a timeout
                    // from a stop.
                    timeout.CancelAfter(item.Interval);
                    try
                    {
                        // Only the poll gets the linked token; OnPollTimeoutAsync below gets the
                        // stop token alone, so the expired timeout does not cut it short.
                        await OnPollAsync(item, linked.Token);
                    }
                    catch (OperationCanceledException) when (item.IsTimedOut)
                    {
                        log.WarnFormat("Poller '{0}' timed out after {1} on {2}", name, item.Interval, item);
                        await OnPollTimeoutAsync(item, cancellationToken);
                    }
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                // Any other failure, including a cancellation that came from neither a stop nor
                // the timeout, is logged and the loop goes on with the next item.
                log.Error($"Poller '{name}' failed to poll {item}", ex);
            }
        }
    }
}

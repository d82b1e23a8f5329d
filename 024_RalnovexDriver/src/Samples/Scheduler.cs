/*
 * Feeds a shared BlockingCollection with poll requests for a set of devices at a fixed interval.
 * The caller fills Items, and Start turns it into PollItems sorted by next poll time and launches
 * one long-running loop. That loop waits until each item is due, queues a copy and advances the
 * original; Stop cancels it and blocks until it ends. The schedule is rebuilt only in Start, so
 * changes to Items take effect at the next Start, and an item whose key survives a restart keeps
 * its timing.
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
    public sealed class Scheduler<T> : IScheduler<T>, IDisposable where T : IDevice
    {
        private readonly Func<DateTime> clock;
        private readonly TimeSpan interval;
        /// <summary>
        /// Gives the key that identifies a device across rebuilds. It defaults to the device
        /// itself, so the default equality of T decides whether an item is reused.
        /// </summary>
        private readonly Func<T, object> keyProvider;
        private readonly string name;
        private readonly List<PollItem<T>> pollItems;
        private readonly BlockingCollection<PollItem<T>> queue;
        private readonly Func<T, object> stateProvider;
        /// <summary>
        /// Guards started, the token source and scheduleTask so that Start and Stop cannot
        /// interleave.
        /// </summary>
        private readonly object startLock;

        // Cancellation of scheduling operations.
        private CancellationTokenSource cancellationTokenSource;

        private bool disposed;
        private Task scheduleTask;
        private readonly bool spreadPollingEnabled;
        private bool started;

        public Scheduler(string name, TimeSpan interval, BlockingCollection<PollItem<T>> queue,
           Func<DateTime> clock, Func<T, object> keyProvider = null, Func<T, object> stateProvider = null, bool spreadPollingEnabled = true)
        {
            if (interval <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(interval), "Must be greater than 0 seconds.");
            }

            this.name = name;
            this.interval = interval;
            this.queue = queue ?? throw new ArgumentNullException(nameof(queue));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            this.keyProvider = keyProvider ?? (item => item);
            this.stateProvider = stateProvider ?? (item => null);
            this.spreadPollingEnabled = spreadPollingEnabled;
            Items = new List<T>();
            pollItems = new List<PollItem<T>>();
            startLock = new object();
        }

        public List<T> Items { get; }

        /// <summary>
        /// A repeat call returns at once. After the first call, Start and Stop throw
        /// ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            cancellationTokenSource?.Dispose();
            disposed = true;
        }

        void IScheduler<T>.Start()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(Scheduler<T>));
            }

            lock (startLock)
            {
                // A second Start while running is ignored, so at most one loop feeds the queue.
                if (started)
                {
                    return;
                }

                log.InfoFormat("Starting scheduler for '{0}'", name);

                BuildSchedule();
                cancellationTokenSource = new CancellationTokenSource();

                // The async lambda makes StartNew return a Task<Task>. Unwrap gives a task that
                // completes only when ScheduledItemsAsync finishes, and that is the task Stop
                // waits on.
                scheduleTask = Task.Factory.StartNew(async () =>
                {
                    await ScheduledItemsAsync(cancellationTokenSource.Token);
                }, TaskCreationOptions.LongRunning).Unwrap();

                started = true;
                log.InfoFormat("Scheduler started for '{0}'", name);
            }
        }

        void IScheduler<T>.Stop()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(Scheduler<T>));
            }

            lock (startLock)
            {
                if (!started)
                {
                    return;
                }

                log.InfoFormat("Scheduler stopping for '{0}'", name);
                // started is cleared before cancelling, and the lock is held through Wait, so a
                // concurrent Start cannot launch a second loop until this one has exited.
                started = false;
                cancellationTokenSource.Cancel();

                // The loop catches cancellation itself, so Wait returns normally; any other fault
                // from the loop surfaces here as an AggregateException.
                scheduleTask.Wait();
                log.InfoFormat("Scheduler stopped for '{0}'", name);
            }
        }

        private void BuildSchedule()
        {
            log.InfoFormat("Building schedule for '{0}' from {1} items, with a poll interval of {2}", name, Items.Count, interval);
            // Create a dictionary of existing items keyed by key.
            var currentItems = pollItems.ToDictionary(item => item.Key);
            pollItems.Clear();
            foreach (var item in Items)
            {
                var key = keyProvider(item);
                var state = stateProvider(item);
                PollItem<T> pollItem;
                if (currentItems.TryGetValue(key, out var currentItem))
                {
                    // Reuse the last state values the item was polled with.
                    pollItem = new PollItem<T>(key, item, interval, clock, state, currentItem.SampleDate,
                        currentItem.PollOffset, currentItem.NextPoll);
                }
                else
                {
                    // A device not seen before gets fresh timing from PollItem, which also
                    // receives the spreadPollingEnabled flag.
                    pollItem = new PollItem<T>(key, item, interval, clock, state, spreadPollingEnabled);
                }

                pollItems.Add(pollItem);
            }

            // Items are sorted by NextPoll, ascending
            pollItems.Sort(PollItemComparer.Default);

            if (pollItems.Count > 0)
            {
                log.InfoFormat("First item is due to be polled for '{0}' at {1} for sample date {2}", name, pollItems[0].NextPoll, pollItems[0].SampleDate);
            }
            else
            {
                log.InfoFormat("There are no items scheduled to be polled for '{0}'", name);
            }
        }

        private async Task ScheduledItemsAsync(CancellationToken cancellationToken)
        {
            try
            {
                // With nothing to poll, the task ends at once, and a later Stop's Wait returns
                // immediately.
                if (pollItems.Count == 0)
                {
                    return;
                }

                while (!cancellationToken.IsCancellationRequested)
                {
                    // Each pass walks the list in BuildSchedule's order and waits for each item in
                    // turn, so a later item is never queued ahead of an earlier one.
                    foreach (var item in pollItems)
                    {
                        if (!item.IsDue(out var due))
                        {
                            // The delay watches the token, so Stop cuts a long wait short with an
                            // OperationCanceledException, which is caught below.
                            await Task.Delay(due, cancellationToken);
                        }

                        // Add a clone of the PollItem to the queue, not the original one since it will be mutated if the collection changes.
                        var clone = item.Clone();
                        // Next runs after Clone, so the queued copy is not affected by whatever
                        // Next changes on the original.
                        item.Next();
                        // Blocks if the queue is bounded and full, and throws on cancellation like
                        // the delay.
                        queue.Add(clone, cancellationToken);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private sealed class PollItemComparer : IComparer<PollItem<T>>
        {
            public static readonly PollItemComparer Default = new PollItemComparer();

            public int Compare(PollItem<T> x, PollItem<T> y)
            {
                if (ReferenceEquals(x, y))
                {
                    return 0;
                }

                // Nulls sort first; otherwise items are ordered by NextPoll, earliest first.
                if (ReferenceEquals(y, null))
                {
                    return 1;
                }

                if (ReferenceEquals(x, null))
                {
                    return -1;
                }

                return x.NextPoll.CompareTo(y.NextPoll);
            }
        }
    }
}

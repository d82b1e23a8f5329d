using System;
using System.Threading;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// One scheduled poll of a target: the sample date it collects for (the start of an
    /// interval), and when it is due (after that interval ends, at the item's offset within the
    /// next, which spreads the polls of many items).
    /// </summary>
    public sealed class PollItem<T>
    {
        private static readonly Random random = new Random();
        private static int lastPollItemId;
        private readonly Func<DateTime> clock;

        public PollItem(object key, T item, TimeSpan interval, Func<DateTime> clock, object state, DateTime sampleDate, TimeSpan pollOffset, DateTime nextPoll)
        {
            if (interval <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(interval), "Must be greater than 0 seconds.");
            }

            Key = key;
            Target = item;
            Interval = interval;
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            State = state;
            SampleDate = sampleDate;
            PollOffset = pollOffset;
            NextPoll = nextPoll;
            PollItemId = Interlocked.Increment(ref lastPollItemId);
        }

        /// <summary>
        /// A new item: it collects for the interval under way now, and is due when that interval
        /// ends, plus a random offset within the interval when polls are spread.
        /// </summary>
        public PollItem(object key, T item, TimeSpan interval, Func<DateTime> clock, object state, bool spread)
            : this(key, item, interval, clock, state, default, TimeSpan.Zero, default)
        {
            var now = clock();
            SampleDate = new DateTime(now.Ticks - now.Ticks % interval.Ticks, now.Kind);
            lock (random)
            {
                PollOffset = spread ? TimeSpan.FromTicks((long)(random.NextDouble() * interval.Ticks)) : TimeSpan.Zero;
            }

            NextPoll = SampleDate + interval + PollOffset;
        }

        public object Key { get; }

        public T Target { get; }

        public TimeSpan Interval { get; }

        public object State { get; }

        public DateTime SampleDate { get; private set; }

        public TimeSpan PollOffset { get; }

        public DateTime NextPoll { get; private set; }

        /// <summary>
        /// Tells this poll from others of the same target in logs.
        /// </summary>
        public int PollItemId { get; }

        /// <summary>
        /// Set by the poller when the poll did not finish within its interval.
        /// </summary>
        public bool IsTimedOut { get; set; }

        /// <summary>
        /// A poll taken so late that the next one of the same target is already due.
        /// </summary>
        internal bool IsMissed => clock() >= NextPoll + Interval;

        public bool IsDue(out TimeSpan due)
        {
            var left = NextPoll - clock();
            due = left > TimeSpan.Zero ? left : TimeSpan.Zero;
            return left <= TimeSpan.Zero;
        }

        public PollItem<T> Clone() => new PollItem<T>(Key, Target, Interval, clock, State, SampleDate, PollOffset, NextPoll);

        public void Next()
        {
            SampleDate += Interval;
            NextPoll += Interval;
        }

        public override string ToString() => $"Poll {PollItemId} of {Target} for {SampleDate:o}, due {NextPoll:o}";
    }
}

/*
 * Supplies the current UTC time in one of two modes chosen at construction. In high-resolution
 * mode each read calls DateTime.UtcNow. Otherwise the last reading is cached and kept while
 * Environment.TickCount stays the same, so reads within one tick return the same value.
 */
using System;

namespace Ralnovex.Common.Utils.Adapters
{
    public sealed class DateTimeFactory : IDateTimeFactory
    {
        /// <summary>
        /// Fixed at construction; the default constructor passes true.
        /// </summary>
        private readonly bool highResolution;
        private int lastTicks;
        private DateTime lastDate;

        public DateTimeFactory() : this(true)
        {
        }

        public DateTimeFactory(bool highResolution)
        {
            this.highResolution = highResolution;
            // Sentinel tick value that forces the first low-resolution read to take a fresh time.
            lastTicks = -1;
            lastDate = DateTime.MinValue;
        }

        public DateTime UtcNow
        {
            get
            {
                if (highResolution)
                {
                    return DateTime.UtcNow;
                }

                var currentTicks = Environment.TickCount;
                // Same millisecond tick as the cached reading, so the cached time is reused
                // instead of querying the clock again.
                if (currentTicks == lastTicks)
                {
                    return lastDate;
                }

                lastTicks = currentTicks;
                lastDate = DateTime.UtcNow;
                return lastDate;
            }
        }
    }
}

/*
 * Helpers that re-express DateTimeOffset values in a time zone and measure how long two periods
 * overlap; DateTimeOffsetDuration uses them for day boundaries and per-day amounts. Both
 * conversion helpers return the input unchanged when the zone is null.
 */
using System;

namespace Ralnovex.Common.Utils.Globalization
{
    public static class DateTimeOffsetUtils
    {
        /// <summary>
        /// Keeps the clock reading of date and attaches the zone's offset at that instant, so the
        /// instant itself moves when the offsets differ. Milliseconds and smaller are dropped.
        /// </summary>
        public static DateTimeOffset ToLocal(DateTimeOffset date, TimeZoneInfo timeZone)
        {
            if (timeZone == null)
            {
                return date;
            }

            var baseUtcOffset = timeZone.GetUtcOffset(date);
            var localTime = new DateTimeOffset(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, baseUtcOffset);

            return localTime;
        }

        /// <summary>
        /// The calendar day is read in date's own offset, without first converting into the zone.
        /// The zone's offset at that day's midnight is then attached.
        /// </summary>
        public static DateTimeOffset ToLocalStartDate(DateTimeOffset date, TimeZoneInfo timeZone)
        {
            if (timeZone == null)
            {
                return date;
            }

            var baseUtcOffset = timeZone.GetUtcOffset(date.Date);
            var localTime = new DateTimeOffset(date.Date, baseUtcOffset);

            return localTime;
        }

        /// <summary>
        /// Returns how long the two periods overlap, which is zero when they only touch or lie
        /// apart. Example: main 10:00–14:00 and interval 12:00–18:00 clip to 12:00–14:00, which is
        /// 2 hours.
        /// </summary>
        public static TimeSpan GetIntersection(
            DateTimeOffset mainStart,
            DateTimeOffset mainEnd,
            DateTimeOffset intervalStart,
            DateTimeOffset intervalEnd)
        {
            if (mainStart > mainEnd)
            {
                throw new InvalidOperationException("Main period must end on, or after, it starts.");
            }

            if (intervalStart > intervalEnd)
            {
                throw new InvalidOperationException("Interval period must end on, or after, it starts");
            }

            if (intervalStart >= mainEnd || intervalEnd <= mainStart)
            {
                return TimeSpan.Zero;
            }

            if (intervalStart >= mainStart && intervalEnd <= mainEnd)
            {
                return intervalEnd - intervalStart;
            }
           
            var start = intervalStart < mainStart ? mainStart : intervalStart;
            var end = intervalEnd > mainEnd ? mainEnd : intervalEnd;

            return end - start;
        }
    }
}

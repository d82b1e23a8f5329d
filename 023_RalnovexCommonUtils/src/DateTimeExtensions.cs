/*
 * Trims or relabels DateTime values. TruncateToSecond and TruncateToDay keep the Kind. AsUtc marks
 * the same clock reading as UTC without converting it and drops ticks below a millisecond.
 */
using System;

namespace Ralnovex.Common.Utils
{
    public static class DateTimeExtensions
    {
        public static DateTime TruncateToSecond(this DateTime date)
        {
            return date - TimeSpan.FromTicks(date.Ticks % TimeSpan.TicksPerSecond);
        }

        public static DateTime TruncateToDay(this DateTime date)
        { 
            return date - date.TimeOfDay;
        }

        public static DateTime AsUtc(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond, DateTimeKind.Utc);
        }
    }
}

/*
 * Represents a span that runs from a start instant for a given duration, and breaks it into one
 * piece for each local calendar day of a time zone. Split walks day by day from local midnight of
 * the start day until it passes the end, and asks a filter how much of the span falls in each day.
 * The default filter counts the whole day. When working hours are given, only that weekday's
 * working window counts. DateTimeOffsetUtils supplies the day boundaries and the overlap lengths.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Common.Utils.Globalization
{
    public class DateTimeOffsetDuration
    {
        public DateTimeOffsetDuration(DateTimeOffset start, TimeSpan duration, TimeZoneInfo timeZone = null)
        {
            TimeZone = timeZone ?? TimeZoneInfo.Utc;
            Start = start;
            // End is the instant start plus duration, shown in the zone's offset. With no zone
            // given, UTC is used.
            End = TimeZoneInfo.ConvertTime(start.Add(duration), TimeZone);
            Duration = duration;
        }

        public DateTimeOffset Start { get; }

        public DateTimeOffset End { get; }

        public TimeSpan Duration { get; }

        public TimeZoneInfo TimeZone { get; }

        public List<DateTimeOffsetDuration> Split(WorkingHoursOfWeek workingHoursOfWeek = null)
        {
            SplitDurationFilter basicNonWorkingHoursSplitFilter = (start, end, current, tz) => GetDurationForDay(start, end, current, tz);

            SplitDurationFilter workingHoursSplitFilter = (start, end, current, tz) =>
                GetDurationForWorkingHours(start, end, current, workingHoursOfWeek);

            SplitDurationFilter dailyDurationCalculator =
                workingHoursOfWeek == null
                    ? basicNonWorkingHoursSplitFilter
                    : workingHoursSplitFilter;

            return Split(dailyDurationCalculator);
        }

        public List<DateTimeOffsetDuration> Split(SplitDurationFilter filter)
        {
            var periods = new List<DateTimeOffsetDuration>();

            var current = DateTimeOffsetUtils.ToLocalStartDate(Start, TimeZone);

            // The do-while always yields at least one piece, so a zero duration still gives a
            // piece for the start day. Example in UTC: start 22:00 with 4 hours ends at 02:00 the
            // next day. The first pass gives 2 hours from the first midnight. The second gives 2
            // hours from the next midnight. The following midnight is past the end, so the loop
            // stops.
            do
            {
                var splitAmount = filter(Start, End, current, TimeZone);
                // Each piece starts at the day's local midnight rather than at the span's start,
                // and its duration is the filter's amount.
                periods.Add(new DateTimeOffsetDuration(current, splitAmount, TimeZone));

                current = DateTimeOffsetUtils.ToLocalStartDate(current.AddDays(1d), TimeZone);
            }
            while (current < End);

            return periods;
        }

        private static TimeSpan GetDurationForDay(DateTimeOffset start, DateTimeOffset end, DateTimeOffset current, TimeZoneInfo timeZone)
        {
            var startOfDay = current;
            var startOfNextDay = DateTimeOffsetUtils.ToLocalStartDate(current.AddDays(1d), timeZone);
            var amountOfDate = DateTimeOffsetUtils.GetIntersection(start, end, startOfDay, startOfNextDay);
            return amountOfDate;
        }

        private static TimeSpan GetDurationForWorkingHours(DateTimeOffset start, DateTimeOffset end, DateTimeOffset current, WorkingHoursOfWeek workingHoursOfWeek)
        {
            // Example: working hours 09:00–17:00 and a span from 08:00 to 12:00 that day give 3
            // hours. A day whose end time is before its start time makes GetIntersection throw.
            var workingHoursOfDay = workingHoursOfWeek[current.DayOfWeek];
            var startOfWorkingHoursOfDay = current.Add(workingHoursOfDay.StartTimeOfDay);
            var endOfWorkingHoursOfDay = current.Add(workingHoursOfDay.EndTimeOfDay);
            var amountOfDuration = DateTimeOffsetUtils.GetIntersection(start, end, startOfWorkingHoursOfDay, endOfWorkingHoursOfDay);
            return amountOfDuration;
        }
    }
}

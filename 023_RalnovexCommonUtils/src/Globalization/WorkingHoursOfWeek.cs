using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace Ralnovex.Common.Utils.Globalization
{
    /// <summary>
    /// Represents a period of working hours in a day without a date. Can be passed by reference and compared for
    /// equality.
    /// </summary>
    public struct WorkingHours : IEquatable<WorkingHours>
    {
        /// <summary>
        /// A working hours representing nothing.
        /// </summary>
        public static readonly WorkingHours None = new WorkingHours();

        /// <summary>
        /// A regular 9 to 5 day.
        /// </summary>
        public static readonly WorkingHours NineToFive = new WorkingHours(TimeSpan.FromHours(9), TimeSpan.FromHours(17));

        /// <summary>
        /// Round the clock hours.
        /// </summary>
        public static readonly WorkingHours AllTimes = new WorkingHours(TimeSpan.Zero, TimeSpan.FromDays(1));

        private const string NotSpecifiedString = "(N/S)";

        private readonly TimeSpan startTimeOfDay;
        private readonly TimeSpan endTimeOfDay;

        /// <summary>
        /// The time at the beginning of a period of working hours.
        /// </summary>
        public TimeSpan StartTimeOfDay => this.startTimeOfDay;

        /// <summary>
        /// The time at the end of a period of working hours.
        /// </summary>
        public TimeSpan EndTimeOfDay => this.endTimeOfDay;

        /// <summary>
        /// The duration of working hours.
        /// </summary>
        public TimeSpan Duration => this.endTimeOfDay - this.startTimeOfDay;

        /// <summary>
        /// Whether a working hours period has been defined.
        /// </summary>
        public bool IsSpecified => this.startTimeOfDay != this.endTimeOfDay;

        /// <summary>
        /// There is no check here, so callers pass a start that is not after the end. IsSpecified
        /// only tests that the two differ.
        /// </summary>
        internal WorkingHours(TimeSpan startTimeOfDay, TimeSpan endTimeOfDay)
        {
            this.startTimeOfDay = startTimeOfDay;
            this.endTimeOfDay = endTimeOfDay;
        }

        /// <summary>
        /// The range is half-open, so the start counts and the end does not. For NineToFive, 16:59
        /// is working time and 17:00 is not. For AllTimes the end is one whole day, so any time of
        /// day falls inside.
        /// </summary>
        internal bool IsWorkingHours(TimeSpan timeOfDay)
        {
            return this.IsSpecified
                   && timeOfDay >= this.startTimeOfDay
                   && timeOfDay < this.endTimeOfDay;
        }

        /// <summary>
        /// Formats this instance as a two-element array containing the start time follow by the end time.
        /// </summary>
        public override string ToString()
        {
            // Any range whose start equals its end prints as "(N/S)", not only None.
            if (!this.IsSpecified)
                return NotSpecifiedString;

            // hh is the hours component, not total hours, so the one-day end of AllTimes prints as
            // "00". The colon has to be escaped in a TimeSpan custom format.
            return String.Format(@"({0:hh\:mm},{1:hh\:mm})", this.startTimeOfDay, this.endTimeOfDay);
        }
        internal StringBuilder AppendTo(StringBuilder sb)
        {
            if (!this.IsSpecified)
                return sb.Append(NotSpecifiedString);

            // Keep this format the same as ToString. This overload appends into the caller's
            // builder without making an intermediate string.
            return sb.AppendFormat(@"({0:hh\:mm},{1:hh\:mm})", this.startTimeOfDay, this.endTimeOfDay);
        }

        /// <inheritdoc />
        public bool Equals(WorkingHours other)
        {
            // Both ends are compared. An unspecified range other than None, such as 9:00 to 9:00,
            // is unequal to None even though both print "(N/S)". The parser never stores such a
            // value.
            return this.startTimeOfDay == other.startTimeOfDay
                   && this.endTimeOfDay == other.endTimeOfDay;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is WorkingHours && this.Equals((WorkingHours)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash uses the same two fields as Equals, so equal values hash alike.
            return HashFunction.Combine(this.startTimeOfDay.GetHashCode(), this.endTimeOfDay.GetHashCode());
        }

        /// <inheritdoc />
        public static bool operator ==(WorkingHours left, WorkingHours right)
        {
            return left.Equals(right);
        }

        /// <inheritdoc />
        public static bool operator !=(WorkingHours left, WorkingHours right)
        {
            return !left.Equals(right);
        }
    }

    /// <remarks>This class has been serialised in the past, do not change, may break serialisation.</remarks>
    [DataContract]
    [JsonConverter(typeof(WorkingHoursOfWeek.WorkingHoursOfWeekJsonConverter))]
    public sealed class WorkingHoursOfWeek : IEquatable<WorkingHoursOfWeek>
    {
        private sealed class WorkingHoursOfWeekJsonConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }
                if (this.CanConvert(value.GetType()))
                {
                    // The value is written as the stored settings string, not as an object. The
                    // built-in values write their literal strings, such as
                    // "-1,-1,9,17,9,17,9,17,9,17,9,17,-1,-1".
                    serializer.Serialize(writer, ((WorkingHoursOfWeek)value).originalString);
                    return;
                }

                throw new JsonSerializationException("Invalid mail address.");
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // A JSON null becomes a null reference, not None.
                if (reader.TokenType == JsonToken.Null)
                    return null;

                // Only a string token is accepted. Numbers, arrays and objects throw.
                if (reader.TokenType != JsonToken.String)
                    throw new JsonSerializationException(String.Format(
                        "Unexpected token or value when parsing working hours collection. Token: {0}, Value: {1}",
                        reader.TokenType, reader.Value));
                try
                {
                    // Any parse failure, including FormatException and the negative-duration
                    // exception, is wrapped below with the raw token text.
                    return ParseFromLocalParameterValue(serializer.Deserialize<string>(reader));
                }
                catch (Exception ex)
                {
                    throw new JsonSerializationException(
                        String.Format("Could not deserialise working hours: {0}", reader.Value), ex);
                }
            }

            /// <summary>
            /// Only the exact type matches. The class is sealed, so there are no subclasses to
            /// consider.
            /// </summary>
            public override bool CanConvert(Type objectType)
            {
                return typeof(WorkingHoursOfWeek) == objectType;
            }
        }
        // We use -1 to represent non-specified times, since 24 means midnight
        private const int NotSpecified = -1;

        /// <summary>A working hours collection that represents nothing.</summary>
        public static readonly WorkingHoursOfWeek None = new WorkingHoursOfWeek(
            new[] { WorkingHours.None, WorkingHours.None, WorkingHours.None, WorkingHours.None, WorkingHours.None, WorkingHours.None, WorkingHours.None },
            TimeSpan.Zero,
            "-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1");

        /// <summary>Monday thru Friday, nine to five business hours.</summary>
        public static readonly WorkingHoursOfWeek NineToFive = new WorkingHoursOfWeek(
            new[] { WorkingHours.None, WorkingHours.NineToFive, WorkingHours.NineToFive, WorkingHours.NineToFive, WorkingHours.NineToFive, WorkingHours.NineToFive, WorkingHours.None },
            new TimeSpan(WorkingHours.NineToFive.Duration.Ticks * 5),
            "-1,-1,9,17,9,17,9,17,9,17,9,17,-1,-1");

        /// <summary>Seven days a week, 24 hours a day.</summary>
        public static readonly WorkingHoursOfWeek RoundTheClock = new WorkingHoursOfWeek(
            new[] { WorkingHours.AllTimes, WorkingHours.AllTimes, WorkingHours.AllTimes, WorkingHours.AllTimes, WorkingHours.AllTimes, WorkingHours.AllTimes, WorkingHours.AllTimes },
            new TimeSpan(TimeSpan.TicksPerDay * DaysPerWeek),
            "0,24,0,24,0,24,0,24,0,24,0,24,0,24");

        /// <summary>The number of hours each working hour of week represents.</summary>
        private const int HoursPerDay = 24;

        /// <summary>The number of days in a week. This is basically a constant.</summary>
        private const int DaysPerWeek = 7;

        /// <summary>
        /// This is the upper bound for Duration, and RoundTheClock reaches it exactly.
        /// </summary>
        private const long TicksPerWeek = TimeSpan.TicksPerDay
            * DaysPerWeek;

        /// <summary>
        /// Index 0 is Sunday, matching the DayOfWeek values 0 to 6. The parser fills the array in
        /// that order, so the first pair in the stored string is Sunday.
        /// </summary>
        private readonly WorkingHours[] workingHoursOfWeek;
        /// <summary>
        /// The text as parsed, including any trailing padding, is kept so JSON writes back exactly
        /// what was read. It plays no part in equality.
        /// </summary>
        private readonly string originalString;

        /// <summary>
        /// The working hours of the day of the week indicated. Exactly the time range in which the user is available
        /// to work may be returned for different days of the week.
        /// <para>This collection may contain non-contiguous sets of working hours.</para>
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="dayOfWeek"/> is not a valid day of the week. This will not occur normally unless the user
        /// adds or removes a day from <see cref="DayOfWeek"/>.
        /// </exception>
        public WorkingHours this[DayOfWeek dayOfWeek]
        {
            get
            {
                var index = (int)dayOfWeek;
                if (index < 0 || index > DaysPerWeek)
                    throw new ArgumentOutOfRangeException(nameof(dayOfWeek), dayOfWeek, "Not a valid day of the week.");

                // DayOfWeek values 0 to 6 map straight onto the array, Sunday to Saturday.
                return this.workingHoursOfWeek[index];
            }
        }

        /// <summary>The total time in a equal period of working hours that constitute the working hours.</summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// The array is stored as given, not copied, so callers must not change it afterwards.
        /// Duration is not recomputed from the array, so the two must agree.
        /// </summary>
        private WorkingHoursOfWeek(WorkingHours[] workingHoursOfWeek, TimeSpan duration, string originalString)
        {
            if (workingHoursOfWeek == null)
                throw new ArgumentNullException(nameof(workingHoursOfWeek));
            if (workingHoursOfWeek.Length != 7)
                throw new ArgumentException("Does not contain " + DaysPerWeek + " working days.", nameof(workingHoursOfWeek));
            // A week's worth of ticks is the most that seven days of at most 24 hours each can add
            // up to.
            if (duration < TimeSpan.Zero || duration.Ticks > TicksPerWeek)
                throw new ArgumentOutOfRangeException(nameof(duration), duration,
                    "Duration must be non-negative and not more than " + DaysPerWeek + " days.");

            this.workingHoursOfWeek = workingHoursOfWeek;
            this.originalString = originalString
                                  ?? throw new ArgumentNullException(nameof(originalString));
            this.Duration = duration;
        }

        /// <summary>
        /// Attempts to parse a working hour of weeks value from a string stored in the database. If the input is
        /// malformed, this method will return <c>false</c>. Usually <see cref="ParseFromLocalParameterValue"/> will be
        /// more useful.
        /// </summary>
        /// <param name="value">The input value.</param>
        /// <param name="result">
        /// The output value, or if the parse failed, <c>null</c>.
        /// </param>
        /// <returns><c>true</c> if the parse succeeded, <c>false</c> if the parse failed.</returns>
        public static bool TryParseFromLocalParameterValue(string value, out WorkingHoursOfWeek result)
        {
            result = null;
            // Null, empty and whitespace-only input all fail without an exception.
            if (String.IsNullOrWhiteSpace(value))
                return false;

            // The split is capped at 15 pieces, so any extra fields stay joined in the last piece
            // and the length check below rejects them. For example, 16 fields give 15 pieces and
            // fail, and 13 fields give 13 pieces and fail. Exactly 14 fields are needed, two per
            // day from Sunday.
            var times = value.Split(new[] { ',' },
                DaysPerWeek * 2 + 1,
                StringSplitOptions.None);

            if (times.Length != 2 * DaysPerWeek)
                return false;

            // Days that are never assigned keep the default value, which is WorkingHours.None.
            var whours = new WorkingHours[7];
            var durations = TimeSpan.Zero;
            for (int day = 0, timeIndex = 0; day <= 6; day++, timeIndex += 2)
            {
                int startTime, endTime;
                // Each value must be -1 or 0 to 24. The default integer parse allows leading and
                // trailing whitespace, so a stored value padded with spaces still parses.
                if (!Int32.TryParse(times[timeIndex], out startTime) || startTime != NotSpecified && (startTime < 0 || startTime > HoursPerDay))
                    return false;
                // An end earlier than its start throws WorkingHoursOfWeekNegativeDurationException
                // rather than returning false, so this Try method can still throw. Every other bad
                // pair only returns false. The message wording depends on whether the end is zero
                // or more.
                if (!Int32.TryParse(times[timeIndex + 1], out endTime) || endTime != NotSpecified && (endTime < startTime || endTime > HoursPerDay))
                {
                    // Compatibility with the old string format means we can't externalise error information
                    // unfortunately, so this information should otherwise be in the product's documentation.
                    if (endTime < startTime)
                        throw new WorkingHoursOfWeekNegativeDurationException(
                            endTime >= 0 ? Enum.GetName(typeof(DayOfWeek), day) + ": The \"From time\" must be less than or equal to the \"To time\""
                                : Enum.GetName(typeof(DayOfWeek), day) + ": The \"To time\" must be greater than or equal to the \"From time\"");
                    return false;
                }
                // Equal values, such as "-1,-1" or "9,9", leave the day as the default None.
                if (startTime != endTime)
                {
                    // A pair with only one side given is widened to the edge of the day. For
                    // example, "-1,15" becomes 00:00 to 15:00 and "9,-1" becomes 09:00 to 24:00.
                    if (endTime == NotSpecified)
                        endTime = HoursPerDay;
                    else if (startTime == NotSpecified)
                        startTime = 0;
                    // check we don't have a half-specified range
                    if (startTime != endTime)
                    {
                        // Only whole hours can be stored. 24 becomes a TimeSpan of one day.
                        var whour = new WorkingHours(TimeSpan.FromHours(startTime), TimeSpan.FromHours(endTime));
                        // The sum is at most 7 × 24 hours, which equals TicksPerWeek, so the
                        // constructor's range check cannot fail on parsed input.
                        durations += whour.Duration;
                        whours[day] = whour;
                    }
                }
            }

            // The raw input, not a normalised form, is kept for serialisation.
            result = new WorkingHoursOfWeek(whours,
                durations,
                value);
            return true;
        }

        /// <summary>
        /// Parses a string value stored in the database, should have the format <c>-1,15,2,19,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1</c>,
        /// but may have trailing whitespace added to pad it to the (maybe ndnecessarily legal) 70-character limit.
        /// </summary>
        /// <param name="value">The input string.</param>
        /// <returns>The working hours or the exception <see cref="FormatException"/> is thrown.</returns>
        /// <exception cref="FormatException"><paramref name="value"/> is incorrectly formatted.</exception>
        public static WorkingHoursOfWeek ParseFromLocalParameterValue(string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            WorkingHoursOfWeek result;
            // A null value throws ArgumentNullException above and a malformed one throws
            // FormatException. A negative-duration exception from the Try method passes through
            // unchanged.
            if (!TryParseFromLocalParameterValue(value, out result))
                throw new FormatException();

            return result;
        }

        /// <summary>
        /// Returns <c>true</c> if the current time in the given time zone falls within one of the periods of working
        /// hours specified for the day of the week in which it falls.
        /// </summary>
        /// <param name="localTimeZone">The time zone in which the working hours apply.</param>
        /// <returns><c>true</c> if the date should be considered a period of working hours.</returns>
        public bool IsWorkingHoursNow(TimeZoneInfo localTimeZone)
        {
            // The current moment is taken in UTC and then converted into the given zone.
            return this.IsWorkingHours(DateTime.UtcNow, localTimeZone);
        }

        /// <summary>
        /// <para>
        /// Returns <c>true</c> if the time specified in the given timezone falls within one of the periods of working
        /// hours specified for the day of the week in which <paramref name="dateTime"/> falls.
        /// </para>
        /// </summary>
        /// <param name="dateTime">
        /// In the behaviour expected by this method, the <see cref="DateTime"/> is in UTC time.
        /// </param>
        /// <param name="localTimeZone"></param>
        /// <returns><c>true</c> if the date should be considered a period of working hours.</returns>
        public bool IsWorkingHours(DateTime dateTime, TimeZoneInfo localTimeZone)
        {
            // ConvertTime takes the source zone from dateTime.Kind, so a UTC value has to carry
            // Kind Utc to be read as UTC.
            var localTime = TimeZoneInfo.ConvertTime(dateTime, localTimeZone);
            return this.IsWorkingHours(localTime);
        }

        /// <summary>
        /// Returns <c>true</c> if the time specified in <paramref name="dateTime"/> falls within one of the periods of
        /// working hours specified for the day of the week in <paramref name="dateTime"/>.
        /// </summary>
        /// <remarks>Ignores time zones and the kind of the <see cref="DateTime"/>.</remarks>
        /// <param name="dateTime"></param>
        /// <returns><c>true</c> if the date should be considered a period of working hours.</returns>
        public bool IsWorkingHours(DateTime dateTime)
        {
            // The day comes from the local DayOfWeek and each range lies within a single day. A
            // Monday 23:30 is checked against Monday's range only.
            return this.workingHoursOfWeek[(int)dateTime.DayOfWeek].IsWorkingHours(dateTime.TimeOfDay);
        }

        /// <inheritdoc />
        public bool Equals(WorkingHoursOfWeek other)
        {
            // Only the seven ranges are compared. Two strings that differ only in padding give
            // equal instances.
            return other != null && this.workingHoursOfWeek.SequenceEqual(other.workingHoursOfWeek);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // A non-WorkingHoursOfWeek object becomes null through "as" and so compares unequal.
            return obj != null && this.Equals(obj as WorkingHoursOfWeek);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash uses the same seven entries as Equals, so equal instances hash alike.
            return HashFunction.GetHashCode(this.workingHoursOfWeek, DaysPerWeek);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // 140 is only an initial capacity, and the builder grows if the text is longer.
            var result = new StringBuilder(140);
            result.Append('{');
            result.Append(DayOfWeek.Sunday);
            result.Append('=');
            this.workingHoursOfWeek[0].AppendTo(result);
            // This loop relies on Monday to Saturday being the consecutive values 1 to 6. Sunday
            // is written first to match the array order.
            for (var dayOfWeek = DayOfWeek.Monday; dayOfWeek <= DayOfWeek.Saturday; dayOfWeek++)
            {
                result.Append(", ");
                result.Append(dayOfWeek);
                result.Append('=');
                this.workingHoursOfWeek[(int)dayOfWeek].AppendTo(result);
            }
            result.Append('}');
            return result.ToString();
        }

        /// <inheritdoc />
        public static bool operator ==(WorkingHoursOfWeek left, WorkingHoursOfWeek right)
        {
            // Two nulls are equal, and a null compared with a non-null is not.
            return ReferenceEquals(left, right) || !ReferenceEquals(left, null) && left.Equals(right);
        }

        /// <inheritdoc />
        public static bool operator !=(WorkingHoursOfWeek left, WorkingHoursOfWeek right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// The setting contains two times for the start and the end of one of the days of the week which are in reverse
    /// order. This is more likely to be an error due to poor validation on our side (our code checks for equality of
    /// the start and end time created by initially setting a day as NotSpecified (-1,-1 in the past)).
    /// </summary>
    [Serializable]
    public class WorkingHoursOfWeekNegativeDurationException : ValidationException
    {
        /// <summary>
        ///  Initializes a new instance of the WorkingHoursOfWeekNegativeDurationException class with a default message.
        /// </summary>
        public WorkingHoursOfWeekNegativeDurationException()
        {
        }

        /// <summary>
        /// Create a new instance of the
        /// WorkingHoursOfWeekNegativeDurationException class.
        /// </summary>
        /// <param name="message">
        /// The message to associate with the exception.
        /// </param>
        public WorkingHoursOfWeekNegativeDurationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Create a new instance of the
        /// WorkingHoursOfWeekNegativeDurationException
        /// class.
        /// </summary>
        /// <param name="message">
        /// The message to associate with the exception.
        /// </param>
        /// <param name="innerException">
        /// The original exception.
        /// </param>
        public WorkingHoursOfWeekNegativeDurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// WorkingHoursOfWeekNegativeDurationException class.
        /// </summary>
        /// <param name="info">
        /// The SerializationInfo that holds the serialized object data about
        /// the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The StreamingContext that contains contextual information about
        /// the source or destination.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="info"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="SerializationException">
        /// The class name is null or <see cref="P:System.Exception.HResult"/>
        /// is zero (0).
        /// </exception>
        protected WorkingHoursOfWeekNegativeDurationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

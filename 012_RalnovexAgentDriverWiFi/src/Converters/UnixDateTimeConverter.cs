/*
 * Reads and writes DateTime values as milliseconds since the Unix epoch in UTC, rejecting null,
 * string tokens and dates before the epoch.
 */
using Newtonsoft.Json;
using System;

namespace Ralnovex.Agent.Driver.WiFi.Converters
{
    /// <summary>
    /// Converts between <see cref="DateTime"/> and Unix epoch.
    /// </summary>
    internal sealed class UnixDateTimeConverter : JsonConverter
    {
        private static DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value is null)
            {
                throw new JsonException("Cannot convert null value to DateTime.");
            }

            if (reader.Value is string)
            {
                throw new JsonException("Cannot convert string to DateTime.");
            }

            // Numeric tokens are converted to long milliseconds, so 1000 reads as 1970-01-01
            // 00:00:01 UTC.
            var value = Convert.ToInt64(reader.Value);
            var date = epoch.AddMilliseconds(value);
            return date;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is null)
            {
                throw new JsonException("Cannot write null DateTime value");
            }

            if (!(value is DateTime))
            {
                throw new JsonException("Cannot write type as a unix date time: " + value.GetType());
            }

            var utcValue = (DateTime)value;
            // SpecifyKind relabels the value without shifting it, so local or unspecified times
            // are treated as if they were already UTC.
            utcValue = DateTime.SpecifyKind(utcValue, DateTimeKind.Utc);

            if (utcValue < epoch)
            {
                throw new ArgumentOutOfRangeException(nameof(value), "date must be on or after 1970-1-1 00:00:00Z.");
            }

            var timeSpan = utcValue - epoch;
            // TotalMilliseconds is a double, so sub-millisecond ticks are written as a fraction; a
            // time 1.5 ms after the epoch writes 1.5.
            writer.WriteValue(timeSpan.TotalMilliseconds);
        }
    }
}

using System;
using System.Globalization;

using Newtonsoft.Json;

namespace Ralnovex.Common.Utils.JsonConverters
{
    /// <summary>
    /// Writes numbers as raw scientific-notation text with four decimal places, for example 1234.5
    /// becomes 1.2345E+003.
    /// </summary>
    public sealed class ScientificNotationJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Formatting uses the invariant culture, so the decimal separator is always a period.
            // Raw output bypasses JSON escaping.
            writer.WriteRawValue(string.Format(CultureInfo.InvariantCulture, "{0:E4}", value));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            // CanConvert always returns false, so the converter is never picked automatically and
            // only applies where it is attached explicitly.
            return false;
        }

        public override bool CanRead
        {
            get { return false; }
        }
    }
}

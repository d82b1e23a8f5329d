/*
 * Lets Json.NET read and write Guid values as JSON strings: ReadJson turns a string token into a
 * Guid, and WriteJson emits the Guid's text form.
 */
using System;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Converters
{
    sealed class GuidConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return objectType == typeof(Guid); }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null token reads as null rather than raising an error.
            if (reader.Value == null) { return null; }

            string str = reader.Value as string;
            if (str == null) { throw new JsonException(String.Format("Cannot convert from type {0} to {1}", reader.Value.GetType(), "Guid")); }
            // An empty string is also treated as no value.
            if (str.Length == 0) { return null; }

            Guid guid;
            if (!Guid.TryParse(str, out guid)) { throw new JsonException("Unable to convert '" + str + " to type Guid"); }
            return guid;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes a JSON null for a null value, otherwise the default hyphenated Guid text.
            writer.WriteValue(value == null ? null : ((Guid)value).ToString());
        }
    }
}

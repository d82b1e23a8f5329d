/*
 * Reads and writes IPAddress values as JSON strings for Json.NET, parsing with IPAddress.TryParse
 * on read and writing the address's text form.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Converters
{
    sealed class IPAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return objectType == typeof(IPAddress); }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null) { return null; }
            string str = reader.Value as string;
            // A token whose value is not a string, such as a number, is rejected with a
            // JsonException instead of being converted.
            if (str == null) { throw new JsonException(String.Format("Cannot convert from type {0} to {1}", reader.Value.GetType(), "IPAddress")); }
            if (str.Length == 0) { return null; }
            IPAddress address;
            // Text that TryParse rejects raises a JsonException that quotes the input.
            if (!IPAddress.TryParse(str, out address)) { throw new JsonException("Unable to convert '" + str + " to type IPAddress"); }
            return address;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { writer.WriteValue(value == null ? null : ((IPAddress)value).ToString()); }
    }
}

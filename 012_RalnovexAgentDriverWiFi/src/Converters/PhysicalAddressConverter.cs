/*
 * Converts PhysicalAddress values to and from JSON strings for Json.NET, accepting colon-separated
 * input on read and writing the compact hexadecimal form.
 */
using System;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Converters
{
    sealed class PhysicalAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return objectType == typeof(PhysicalAddress); }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null) { return null; }
            string str = reader.Value as string;
            if (str == null) { throw new JsonException(String.Format("Cannot convert from type {0} to {1}", reader.Value.GetType(), "PhysicalAddress")); }
            if (str.Length == 0) { return null; }

            try
            {
                // Colons are removed and letters uppercased before parsing, so "00:1a:2b:3c:4d:5e"
                // becomes "001A2B3C4D5E".
                str = str.Replace(":", String.Empty).ToUpperInvariant();
                return PhysicalAddress.Parse(str);
            }
            catch (Exception ex)
            {
                // The parse failure becomes the inner exception, and the message shows the already
                // stripped string.
                throw new JsonException("Unable to convert '" + str + " to type PhysicalAddress", ex);
            }
        }
        /// <summary>
        /// PhysicalAddress.ToString writes hex digits without separators, so colons read in are not
        /// restored.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { writer.WriteValue(value == null ? null : ((PhysicalAddress)value).ToString()); }
    }
}

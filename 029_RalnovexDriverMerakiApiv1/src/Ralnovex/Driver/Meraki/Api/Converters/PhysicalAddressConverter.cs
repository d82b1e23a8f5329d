/*
 * Converts between JSON strings and PhysicalAddress for Newtonsoft. A null token or an empty
 * string reads as null, and a non-string token throws. Other text is normalized and parsed, and a
 * parse failure is wrapped in a JsonException.
 */
using System;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.Converters
{
    sealed class PhysicalAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PhysicalAddress);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value is null)
            {
                return null;
            }

            var value = reader.Value as string;
            if (value is null)
            {
                throw new JsonException($"Cannot convert from type {reader.Value.GetType()} to {nameof(PhysicalAddress)}");
            }

            if (value.Length == 0)
            {
                return null;
            }

            try
            {
                // Strips colons and upper-cases the text before parsing, so "00:1a:2b:3c:4d:5e"
                // becomes "001A2B3C4D5E".
                value = value.Replace(":", string.Empty).ToUpperInvariant();
                return PhysicalAddress.Parse(value);
            }
            catch (Exception exception)
            {
                // Keeps the parse error as the inner exception; the message shows the already
                // normalized text.
                throw new JsonException($"Unable to convert '{value} to type {nameof(PhysicalAddress)}", exception);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // PhysicalAddress.ToString emits hex digits without separators, so a value written
            // here loses the colons it was read with.
            writer.WriteValue(value != null ? value.ToString() : null);
        }
    }
}

/*
 * Converts between JSON strings and IPAddress for Newtonsoft. A null token or an empty string
 * reads as null, a non-string token throws, and text that does not parse throws a JsonException.
 * Writing emits the address text, or JSON null for a null value.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.Converters
{
    sealed class IPAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPAddress);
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
                throw new JsonException($"Cannot convert from type {reader.Value.GetType()} to {nameof(IPAddress)}");
            }

            if (value.Length == 0)
            {
                return null;
            }

            // TryParse accepts both IPv4 and IPv6 text, so either form is read.
            if (!IPAddress.TryParse(value, out var ip))
            {
                throw new JsonException($"Unable to convert '{value} to type {nameof(IPAddress)}");
            }

            return ip;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null address is written as JSON null, which the read path turns back into null.
            writer.WriteValue(value != null ? value.ToString() : null);
        }
    }
}

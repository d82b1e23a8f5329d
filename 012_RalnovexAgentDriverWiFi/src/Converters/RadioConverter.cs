/*
 * Converts radio bands to and from the JSON strings "2.4G" and "5G", and passes plain string
 * values through unchanged in both directions.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Newtonsoft.Json;
using System;

namespace Ralnovex.Agent.Driver.WiFi.Converters
{
    internal sealed class RadioConverter : JsonConverter
    {
        public const string Band2400MHz = "2.4G";
        public const string Band5000MHz = "5G";

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(RadioBand) || objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The check still matters when the converter is attached by attribute, since Json.NET
            // then does not call CanConvert.
            if (!CanConvert(objectType))
            {
                throw new JsonSerializationException("Cannot convert to object type: " + objectType);
            }

            // Non-string tokens such as numbers or null become null here, which then reads as
            // RadioBand.None.
            var value = reader.Value as string;
            if (objectType == typeof(string))
            {
                return value;
            }

            // Matching is exact and case-sensitive, so "5g" or "5 GHz" reads as RadioBand.None
            // rather than failing.
            return value switch
            {
                Band2400MHz => RadioBand.Band2400MHz,
                Band5000MHz => RadioBand.Band5000MHz,
                _ => RadioBand.None,
            };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is null)
            {
                throw new JsonSerializationException("The converter does not support null values");
            }

            if (value is string)
            {
                writer.WriteValue((string)value);
                return;
            }

            if (value is RadioBand)
            {
                var radioBand = (RadioBand)value;
                switch (radioBand)
                {
                    case RadioBand.Band2400MHz:
                        writer.WriteValue(Band2400MHz);
                        return;
                    case RadioBand.Band5000MHz:
                        writer.WriteValue(Band5000MHz);
                        return;
                    // None and any other undefined band can't be written, so a band read as None
                    // throws when written back out.
                    default:
                        throw new JsonSerializationException("The converter does not support radio band: " + radioBand);
                }
            }

            throw new JsonSerializationException("The converter does not support type: " + value.GetType());
        }
    }
}

/*
 * Reads and writes enum properties as their EnumUtil wire names. When built with a default value,
 * as the property attributes do, unreadable input becomes that default instead of an error.
 * Without a default, the same input throws JsonException. Writing never falls back.
 */
using System;
using Newtonsoft.Json;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters
{
    internal sealed class TolerantEnumConverter : JsonConverter
    {
        /// <summary>
        /// Null makes reading strict; any other value is returned unchanged for every token that
        /// cannot be parsed.
        /// </summary>
        private readonly object defaultValue;

        public TolerantEnumConverter()
        {
            this.defaultValue = null;
        }

        public TolerantEnumConverter(object defaultValue)
        {
            this.defaultValue = defaultValue;
        }

        public override bool CanConvert(Type objectType)
        {
            if (objectType == null)
            {
                return false;
            }

            return objectType.IsEnum;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // Numbers and nulls are not accepted, so a numeric enum code takes the default path.
            if (reader.TokenType != JsonToken.String)
            {
                return GetDefault($"Unexpected token type: {reader.TokenType}.");
            }

            string s = reader.Value?.ToString();
            if (string.IsNullOrEmpty(s))
            {
                // This check keeps empty text away from EnumUtil, which throws on an empty name.
                return GetDefault("Nullable enums not supported.");
            }

            bool success = EnumUtil.TryGetEnumValue(s, objectType, out object value);
            if (!success)
            {
                // Example: with Direction.Unknown as the default, an unrecognized direction string
                // yields Direction.Unknown.
                return GetDefault("Unable to parse enum value '" + s + "'");
            }

            return value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                throw new JsonException("Nullable enums not supported.");
            }

            // Undefined values, such as a cast integer, have no name and throw.
            bool success = EnumUtil.TryGetEnumName((Enum) value, out string @enum);
            if (!success)
            {
                throw new JsonException($"Cannot get enum name for: {value}.");
            }

            writer.WriteValue(@enum);
        }

        private object GetDefault(string errorMessage)
        {
            if (this.defaultValue == null)
            {
                throw new JsonException(errorMessage);
            }

            return this.defaultValue;
        }
    }
}

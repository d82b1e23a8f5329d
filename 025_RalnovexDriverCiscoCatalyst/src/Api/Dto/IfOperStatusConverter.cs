/*
 * Maps string JSON values for an interface's operational state onto IfOperStatus when
 * Newtonsoft.Json deserializes. It ignores letter case and accepts either short words or forms
 * prefixed with "if-oper-state-". It only reads, and writing is unsupported.
 */
namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    using System;
    using Newtonsoft.Json;

    public sealed class IfOperStatusConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IfOperStatus);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Null JSON tokens return null, not IfOperStatus.Unknown.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // The token kind is checked before the target type, so a numeric value fails with this
            // message even when the target is IfOperStatus.
            if (reader.TokenType != JsonToken.String)
            {
                throw new JsonSerializationException("Converter can only be used for string JSON enum values.");
            }

            // Any target type other than exactly IfOperStatus throws here, using the same test as
            // CanConvert.
            if (!CanConvert(objectType))
            {
                throw new JsonSerializationException("Converter can only be used to convert IfOperStatus enums.");
            }

            var str = (string)reader.Value;

            if (str == null)
            {
                return IfOperStatus.Unknown;
            }

            // Lowercasing first lets "Down" or "IF-OPER-STATE-DOWN" match the lowercase cases.
            switch (str.ToLower())
            {
                case "up":
                case "if-oper-state-up":
                    return IfOperStatus.Up;
                case "down":
                case "if-oper-state-down":
                    return IfOperStatus.Down;
                // Unlike the admin converter, "ready" here yields its own Ready value.
                case "ready":
                case "if-oper-state-ready":
                    return IfOperStatus.Ready;
                // Unlisted strings fall back to Unknown.
                default:
                    return IfOperStatus.Unknown;
            }
        }

        /// <summary>
        /// Writing always throws NotSupportedException.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Converts string JSON values for an interface's administrative state into IfAdminStatus during
 * Newtonsoft.Json deserialization. It ignores letter case and accepts either short words or forms
 * prefixed with "if-state-". Writing back to JSON is not supported.
 */
namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    using System;
    using Newtonsoft.Json;

    public sealed class IfAdminStatusConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IfAdminStatus);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null yields null rather than Unknown, so the result depends on whether the
            // target member can hold null.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Numbers, booleans and objects raise an exception instead of mapping to Unknown.
            if (reader.TokenType != JsonToken.String)
            {
                throw new JsonSerializationException("Converter can only be used for string JSON enum values.");
            }

            if (!CanConvert(objectType))
            {
                throw new JsonSerializationException("Converter can only be used to convert IfAdminStatus enums.");
            }

            var str = (string)reader.Value;

            if (str == null)
            {
                return IfAdminStatus.Unknown;
            }

            // Matching runs on lowercased text, so "UP" and "If-State-Up" both give Up.
            switch (str.ToLower())
            {
                case "up":
                case "if-state-up":
                    return IfAdminStatus.Up;

                case "down":
                case "if-state-down":
                    return IfAdminStatus.Down;

                // Both "ready" and "if-state-testing" map to Testing.
                case "ready":
                case "if-state-testing":
                    return IfAdminStatus.Testing;

                // Any unrecognised string, for example "dormant", becomes Unknown rather than
                // failing.
                default:
                    return IfAdminStatus.Unknown;
            }
        }

        /// <summary>
        /// Serialization always throws, so this converter only reads.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}

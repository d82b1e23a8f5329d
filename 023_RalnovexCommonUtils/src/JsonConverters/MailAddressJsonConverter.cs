/*
 * Newtonsoft.Json converter that writes a MailAddress as its ToString text and reads a JSON string
 * back through the MailAddress constructor. JSON null maps to null in both directions.
 */
using System;
using System.Net.Mail;

using Newtonsoft.Json;

namespace Ralnovex.Common.Utils.JsonConverters
{
    public sealed class MailAddressJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // CanConvert accepts only the exact MailAddress type, so subclasses and other values
            // throw.
            if (CanConvert(value.GetType()))
            {
                writer.WriteValue(value.ToString());
                return;
            }

            throw new JsonSerializationException("Invalid mail address.");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Numbers, objects and other non-string tokens are rejected before any parsing.
            if (reader.TokenType != JsonToken.String)
            {
                throw new JsonSerializationException(
                    string.Format("Unexpected token or value when parsing mail address. Token: {0}, Value: {1}", reader.TokenType, reader.Value));
            }

            // Format errors from the MailAddress constructor are rethrown as
            // JsonSerializationException, with the original kept as the inner exception.
            try
            {
                return new MailAddress((string)reader.Value);
            }
            catch (Exception ex)
            {
                throw new JsonSerializationException(string.Format("Could not deserialise mail address: {0}", reader.Value), ex);
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(MailAddress) == objectType;
        }
    }
}

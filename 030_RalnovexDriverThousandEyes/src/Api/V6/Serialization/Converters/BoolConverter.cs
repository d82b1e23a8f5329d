/*
 * Maps the API's numeric 1/0 flags onto bool and bool? properties in both directions.
 */
using System;
using Newtonsoft.Json;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters
{
    /// <summary>
    ///     Original API provided bool values as `1` or `0` requiring a converter to place them in bool data types.
    /// </summary>
    internal sealed class BoolConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteValue((bool?) null);
            }
            else
            {
                // A non-null value here is a boxed bool and is written as 1 or 0.
                writer.WriteValue((bool) value ? 1 : 0);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            if (objectType == typeof(bool?))
            {
                // Compares the token's text to "1": 1 reads as true, 0 or any other value reads as
                // false, and a JSON null stays null.
                bool? result = reader.Value != null ? reader.Value.ToString() == "1" : null;
                return result;
            }

            if (objectType == typeof(bool))
            {
                if (reader.Value == null)
                {
                    // A null token cannot become a plain bool, so it fails rather than defaulting
                    // to false.
                    throw new JsonException("Cannot deserialize null to a non-nullable boolean value.");
                }

                return reader.Value.ToString() == "1";
            }

            // Reached when an attribute puts this converter on a property of some other type.
            throw new JsonException($"Unable to convert value '{reader.Value}' to non-boolean type {objectType.Name}");
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool) || objectType == typeof(bool?);
        }
    }
}

using System;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Serialisation
{
    /// <summary>
    ///     A general purpose JSON converter for <see cref="string" /> types.
    /// </summary>
    /// <typeparam name="T">
    ///     The type to read/write.
    /// </typeparam>
    public abstract class StringJsonConverter<T> : JsonConverter
    {
        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value is written as JSON null, which ReadJson turns back into null.
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // Values are written through ToString(), so T's ToString output must be something
            // Parse can read back.
            if (value is T)
            {
                writer.WriteValue(value.ToString());
                return;
            }

            throw new JsonSerializationException("Unexpected value type when writing " + typeof(T) + ": " + value);
        }

        /// <inheritdoc />
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only the exact type T is handled; CanConvert also refuses derived types, so this
            // guards direct calls.
            if (objectType != typeof(T))
            {
                throw new JsonSerializationException("Unexpected object type when reading " + typeof(T) + ": " + objectType);
            }

            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Numbers, objects and arrays are rejected; only a JSON string or null is read.
            if (reader.TokenType != JsonToken.String)
            {
                throw new JsonSerializationException("Unexpected token type when reading " + typeof(T) + ": " + reader.TokenType);
            }

            // Every parse failure becomes a JsonSerializationException with the original exception
            // kept as the inner exception.
            try
            {
                // ReSharper disable once PossibleNullReferenceException
                return Parse((string)reader.Value);
            }
            catch (Exception ex)
            {
                throw new JsonSerializationException("Error reading " + typeof(T) + ".", ex);
            }
        }

        /// <inheritdoc />
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T);
        }

        /// <summary>
        ///     Parse the specified value to an instance of <typeparamref name="T" />.
        /// </summary>
        /// <param name="value">
        ///     The <see cref="string" /> value.
        /// </param>
        /// <returns>
        ///     The instance of <typeparamref name="T" />.
        /// </returns>
        protected abstract T Parse(string value);
    }
}

/*
 * Converts enum values for Newtonsoft while tolerating unknown values. Reading accepts a string
 * token that matches a member name regardless of case, or an integer token equal to a defined
 * value. Anything else gives null for nullable enum targets, or the configured default for plain
 * enums. It throws when there is no default or when the default belongs to another enum type.
 * Writing emits the value's ToString text. The default is supplied through the JsonConverter
 * attribute argument, which Newtonsoft passes to the one-argument constructor.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Ralnovex.Driver.Meraki.Api.Converters
{
    sealed class DefaultValueEnumConverter : JsonConverter
    {
        /// <summary>
        /// The fallback returned for unmatched input on non-nullable targets; it is boxed as Enum.
        /// </summary>
        private readonly Enum defaultValue;

        public DefaultValueEnumConverter()
        {
            // Enum is a reference type, so default here is null, and any unmatched value throws on
            // non-nullable targets.
            this.defaultValue = default;
        }

        public DefaultValueEnumConverter(Enum defaultValue)
        {
            this.defaultValue = defaultValue;
        }

        public override bool CanConvert(Type objectType)
            => (IsNullable(objectType) ? Nullable.GetUnderlyingType(objectType) : objectType)?.IsEnum == true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var isNullable = IsNullable(objectType);
            var enumType = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;
            
            if (enumType == null)
            {
                throw new JsonException("Unable to determine enum type.");
            }

            // A string such as "hub" matches a member named Hub; failed matches fall through to
            // the fallback steps below.
            if (reader.TokenType == JsonToken.String && TryConvertStringEnumValue(reader.Value, enumType, out var convertedString))
            {
                return convertedString;
            }

            if (reader.TokenType == JsonToken.Integer && TryConvertIntegerEnumValue(reader.Value, enumType, out var convertedInt))
            {
                return convertedInt;
            }

            // This check comes before the default check, so nullable targets never receive the
            // default. A JSON null or a token of another kind also lands here or below.
            if (isNullable)
            {
                return null;
            }

            if (this.defaultValue == null)
            {
                throw new JsonException($"The value {reader.Value} could not be converted, and no default value has been specified.");
            }

            // Requires the exact enum type, so a default from another enum throws even when its
            // numeric value would fit.
            if (this.defaultValue.GetType() != enumType)
            {
                throw new JsonException($"The default of type {this.defaultValue.GetType()} is not of the expected type {objectType}");
            }

            return this.defaultValue;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // ToString yields the member name for defined values, which the string path above
            // reads back.
            writer.WriteValue(value.ToString());
        }

        private static bool IsNullable(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);

        private static bool TryConvertStringEnumValue(object value, Type enumType, out object convertedValue)
        {
            var enumMember = value.ToString();
            var enumValue = Enum.GetNames(enumType).FirstOrDefault(name => string.Equals(name, enumMember, StringComparison.OrdinalIgnoreCase));
            // An empty string fails the match and falls through to the fallback.
            if (!string.IsNullOrEmpty(enumMember) && enumValue != null)
            {
                convertedValue = Enum.Parse(enumType, enumValue);
                return true;
            }

            convertedValue = null;
            return false;
        }

        private static bool TryConvertIntegerEnumValue(object value, Type enumType, out object convertedValue)
        {
            // Integer tokens arrive as long; a value outside the Int32 range makes Convert.ToInt32
            // throw OverflowException.
            var intValue = Convert.ToInt32(value);
            // The cast requires the enum's underlying type to be int.
            var enumMember = (int[])Enum.GetValues(enumType);

            if (enumMember.Contains(intValue))
            {
                // Parsing the numeric text returns the member with that value; for example, 2
                // becomes "2" and then the member valued 2.
                convertedValue = Enum.Parse(enumType, intValue.ToString());
                return true;
            }

            convertedValue = null;
            return false;
        }
    }
}

using Newtonsoft.Json;
using System;
using System.Linq;

namespace Ralnovex.Agent.Driver.WiFi.Converters
{
    /// <summary>
    /// Reads enums from names, ignoring case, or from integers. When a value cannot be matched it
    /// returns null for nullable targets, the configured default otherwise, or throws.
    /// </summary>
    public sealed class DefaultValueEnumConverter : JsonConverter
    {
        private readonly Enum defaultValue;

        /// <summary>
        /// Constructs a new instance of the <see cref="DefaultValueEnumConverter" /> class.
        /// </summary>
        public DefaultValueEnumConverter()
        {
            // With no default set, an unmatched value for a non-nullable enum throws.
            defaultValue = null;
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="DefaultValueEnumConverter" /> class with the given default value.
        /// </summary>
        public DefaultValueEnumConverter(Enum defaultValue)
        {
            this.defaultValue = defaultValue;
        }

        /// <summary>
        /// Checks whether the given type can be converted by this converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            // Try to resolve the destination type from the used generic type.
            var type = IsNullable(objectType) ? Nullable.GetUnderlyingType(objectType) : objectType;

            // If the type is null, convert will not pick this converter.
            return type != null && type.IsEnum;
        }

        /// <summary>
        /// Converts the enum from a JSON string or integer value.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var isNullableType = IsNullable(objectType);
            var type = isNullableType
                ? Nullable.GetUnderlyingType(objectType)
                : objectType;

            if (type == null)
            {
                // Nullable<T> always has an underlying type, so this branch is only a guard.
                throw new JsonException("Unable to determine enum type.");
            }
            else if (reader.TokenType == JsonToken.String)
            {
                if (TryConvertStringEnumValue(reader.Value, type, out object stringEnum))
                {
                    return stringEnum;
                }
            }
            else if (reader.TokenType == JsonToken.Integer)
            {
                if (TryConvertIntegerEnumValue(reader.Value, type, out object integerEnum))
                {
                    return integerEnum;
                }
            }

            // If the token type isn't a token type we can handle, skip it.
            // If it's a nullable type, return null. If it isn't use the default value if set.
            if (isNullableType)
            {
                // For nullable enums an unknown value becomes null, even when a default is set.
                return null;
            }

            if (defaultValue is object)
            {
                // Check that the default value is actually of the specified enum.
                var defaultValueType = defaultValue.GetType();
                // The default must be exactly the target enum type, so one converter instance
                // suits only one enum type.
                if (defaultValueType != type)
                {
                    var message = String.Format("The default of type {0} is not of the expected type {1}",
                        defaultValueType, objectType);
                    throw new JsonException(message);
                }

                return defaultValue;
            }
            else
            {
                var message = String.Format("The value {0} could not be converted, and no default value has been specified.", reader.Value);
                throw new JsonException(message);
            }
        }

        /// <summary>
        /// Converts an enum to a JSON string value.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes the member name, which ReadJson reads back. A value with no named member
            // writes its number as a string, and that string does not read back.
            writer.WriteValue(value.ToString());
        }

        private static bool IsNullable(Type type)
        {
            return type.IsGenericType &&
                type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        private static bool TryConvertStringEnumValue(object value, Type enumType, out object convertedValue)
        {
            var enumMember = value.ToString();
            // Matching ignores case, so "online" and "ONLINE" both find the member Online.
            var memberName = Enum.GetNames(enumType)
                .FirstOrDefault(name => String.Equals(name, enumMember, StringComparison.OrdinalIgnoreCase));
            if (!String.IsNullOrEmpty(enumMember) && memberName is object)
            {
                convertedValue = Enum.Parse(enumType, memberName);
                return true;
            }

            convertedValue = null;
            return false;
        }

        private static bool TryConvertIntegerEnumValue(object value, Type enumType, out object convertedValue)
        {
            // The cast to int[] below works only for enums backed by int, and other backing types
            // throw. A JSON integer outside the int range overflows in Convert.ToInt32.
            var enumMember = Convert.ToInt32(value);
            var enumValues = (int[])Enum.GetValues(enumType);
            if (enumValues.Contains(enumMember))
            {
                convertedValue = Enum.Parse(enumType, enumMember.ToString());
                return true;
            }

            convertedValue = null;
            return false;
        }
    }
}

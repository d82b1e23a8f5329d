/*
 * Turns text into a Version and back for TypeConverter users such as the configuration system,
 * with an empty text standing for no version in both directions.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Ralnovex.Agent.Serialisation
{
    /// <summary>
    /// Converts a Version to and from its text ("8.2.0.0"), for command lines and configuration.
    /// An empty text is no version.
    /// </summary>
    public sealed class VersionTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string valueAsString)
                return valueAsString.Length == 0 ? null : Version.Parse(valueAsString);

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return value == null ? string.Empty : value.ToString();

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

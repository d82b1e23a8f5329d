/*
 * Lets TypeDescriptor-based code convert ActivationCode to and from strings, copy it, and describe
 * how to rebuild it through an InstanceDescriptor. Strings go through ActivationCode.Parse and
 * ToString, and copies go through the ActivationCode copy constructor.
 */
using System.ComponentModel;
using System;
using System.Globalization;
using Ralnovex.Agent.Security;


namespace Ralnovex.Agent.Serialisation
{
    public sealed class ActivationCodeTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType == typeof(string) || sourceType == typeof(ActivationCode) || base.CanConvertFrom(context, sourceType));
        }

        /// <summary>
        /// Errors from parsing a string propagate unchanged. Types other than string and
        /// ActivationCode go to the base, which throws NotSupportedException.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string valueAsString = value as string;
            if (valueAsString != null)
                return ActivationCode.Parse(valueAsString);

            if (value is ActivationCode)
                return new ActivationCode((ActivationCode)value);

            return base.ConvertFrom(context, culture, value);
        }


        /// <summary>
        /// String is not listed here because the base TypeConverter already reports string as a
        /// supported target.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) || destinationType == typeof(ActivationCode) || base.CanConvertTo(context, destinationType));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
                throw new ArgumentNullException("destinationType");

            ActivationCode activationCode = value as ActivationCode;
            if (activationCode != null)
            {
                if (destinationType == typeof(string))
                {
                    return activationCode.ToString();
                }
                if (destinationType == typeof(ActivationCode))
                {
                    return new ActivationCode(activationCode);
                }
                if (destinationType == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
                {
                    // Describes the value as a call to the ActivationCode(ActivationCode)
                    // constructor, with the value itself as the argument.
                    System.Reflection.ConstructorInfo constructorInfo = typeof(ActivationCode).GetConstructor(new[] { typeof(ActivationCode) });
                    return new System.ComponentModel.Design.Serialization.InstanceDescriptor(constructorInfo, new object[] { activationCode });
                }
            }
            // Reached when value is not an ActivationCode, or when the target type is none of the
            // three handled above.
            return base.ConvertTo(context, culture, value, destinationType);
        }


        /// <summary>
        /// Only strings are checked; any other value, including an ActivationCode instance, gives
        /// false.
        /// </summary>
        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            string valueAsString = value as string;
            return valueAsString != null && ActivationCode.IsValid(valueAsString);
        }
    }
}

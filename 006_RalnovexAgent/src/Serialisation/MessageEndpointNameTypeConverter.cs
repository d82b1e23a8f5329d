using System;
using System.ComponentModel;
using System.Globalization;

namespace Ralnovex.Agent.Serialisation
{
    /// <summary>
    ///     Type converter for <see cref="MessageEndpointName" /> types.
    /// </summary>
    /// <typeparam name="TName">
    ///     A concrete derivation of <see cref="MessageEndpointName" />.
    /// </typeparam>
    public abstract class MessageEndpointNameTypeConverter<TName> : TypeConverter
        where TName : MessageEndpointName
    {
        /// <inheritdoc cref="TypeConverter.CanConvertFrom(ITypeDescriptorContext, Type)" />
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Accepting TName itself lets ConvertFrom hand back a copy instead of the caller's
            // instance.
            return sourceType == typeof(string) || sourceType == typeof(TName);
        }

        /// <inheritdoc cref="TypeConverter.ConvertFrom(ITypeDescriptorContext,CultureInfo,Object)" />
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // Null, empty and whitespace-only text all convert to null rather than failing, so
                // Parse implementations never see them.
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }

                return Parse(text);
            }

            // A TName value is shallow-cloned, so the result is a new instance but shares any
            // referenced members with the source.
            if (value is TName name)
            {
                return name.ShallowClone();
            }

            // Any other source type, including null, ends here; value?.GetType() keeps the message
            // from throwing on null.
            throw new NotSupportedException($"Cannot convert from '{value?.GetType()}' to '{typeof(TName)}'.");
        }

        /// <inheritdoc cref="TypeConverter.CanConvertTo(ITypeDescriptorContext, Type)" />
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(TName) || base.CanConvertTo(context, destinationType);
        }

        /// <inheritdoc cref="TypeConverter.ConvertTo(ITypeDescriptorContext,CultureInfo,Object,Type)" />
        public override object ConvertTo(
            ITypeDescriptorContext context,
            CultureInfo culture,
            object value,
            Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException(nameof(destinationType));
            }

            // A null value converts to null for every destination type, before any type checks
            // run.
            if (value == null)
            {
                return null;
            }

            if (value is TName name)
            {
                if (destinationType == typeof(string))
                {
                    return name.ToString();
                }

                if (destinationType == typeof(TName))
                {
                    return name.ShallowClone();
                }
            }

            // String and TName are handled above; every other destination falls back to the base
            // TypeConverter behaviour.
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <inheritdoc cref="TypeConverter.IsValid(ITypeDescriptorContext, Object)" />
        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            // Text is checked only against the shared name rules here; derived converters with
            // stricter parsing override this method.
            if (value is string text)
            {
                return MessageEndpointName.IsValidName(text);
            }

            return value is TName;
        }

        /// <summary>
        ///     When overridden in a derived class, parses the specified value and returns an instance of <typeparamref name="TName" />.
        /// </summary>
        /// <remarks>
        ///     Implementations do not need to deal with whitespace only strings or <c>null</c> values.
        /// </remarks>
        /// <param name="value">
        ///     The value to parse.
        /// </param>
        /// <returns>
        ///     An instance of <typeparamref name="TName" />.
        /// </returns>
        protected abstract TName Parse(string value);
    }
}

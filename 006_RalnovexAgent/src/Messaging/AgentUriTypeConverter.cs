/*
 * Converts among AgentUri, Uri and string by reusing UriTypeConverter: incoming values become a
 * Uri and are then checked by the AgentUri constructor, while outgoing AgentUri values are
 * unwrapped to their Uri before the base converter formats them.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Ralnovex.Agent.Messaging
{
    /// <summary>
    ///     A type converter for converting <see cref="AgentUri" /> instances.
    /// </summary>
    public sealed class AgentUriTypeConverter : UriTypeConverter
    {
        /// <inheritdoc />
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == null)
            {
                throw new ArgumentNullException(nameof(sourceType));
            }

            return sourceType == typeof(string) || typeof(Uri).IsAssignableFrom(sourceType) ||
                   sourceType == typeof(AgentUri);
        }

        /// <inheritdoc />
        public override object ConvertFrom(ITypeDescriptorContext context,
            CultureInfo culture,
            object value)
        {
            // We don't actually need the culture, because URI conversions are culture-independent.
            if (value is AgentUri agentUri)
            {
                return new AgentUri(agentUri);
            }

            // Strings and Uri values pass through the base converter first. The AgentUri
            // constructor then throws FormatException unless the Uri is absolute, has no query,
            // uses the agent or gateway scheme and has a two- or three-segment path.
            return new AgentUri((Uri)base.ConvertFrom(context, culture, value));
        }

        /// <inheritdoc />
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || destinationType == typeof(Uri) ||
                   destinationType == typeof(AgentUri);
        }

        /// <inheritdoc />
        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture,
            object value,
            Type destinationType)
        {
            if (value is AgentUri agentUri)
            {
                if (destinationType == typeof(AgentUri))
                {
                    return new AgentUri(agentUri);
                }

                // Unwrapping to the inner Uri lets the base converter produce the string or Uri
                // output.
                return base.ConvertTo(context, culture, agentUri.Uri, destinationType);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <inheritdoc />
        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            if (value is string text)
            {
                // Applies the same rules as ConvertFrom but reports failure as false rather than
                // throwing.
                return AgentUri.TryParse(text, out _);
            }

            return value is AgentUri;
        }
    }
}

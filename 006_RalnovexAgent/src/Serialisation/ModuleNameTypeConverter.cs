/*
 * Supplies ModuleName parsing to the shared endpoint-name converter, which handles null and
 * whitespace strings before it calls Parse.
 */
using System.ComponentModel;

namespace Ralnovex.Agent.Serialisation
{
    /// <summary>
    ///     Type converter for <see cref="ModuleName" /> types.
    /// </summary>
    public sealed class ModuleNameTypeConverter : MessageEndpointNameTypeConverter<ModuleName>
    {
        /// <inheritdoc cref="TypeConverter.IsValid(ITypeDescriptorContext, Object)" />
        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            if (value is string text)
            {
                // Checks strings with ModuleName.TryParse instead of the base endpoint-name check,
                // so IsValid agrees with what Parse accepts.
                return ModuleName.TryParse(text, out _);
            }

            return value is ModuleName;
        }

        /// <inheritdoc />
        protected override ModuleName Parse(string value)
        {
            return ModuleName.Parse(value);
        }
    }
}

namespace Ralnovex.Agent.Serialisation
{
    /// <summary>
    ///     JSON converter for <see cref="ModuleName" />.
    /// </summary>
    public sealed class ModuleNameJsonConverter : StringJsonConverter<ModuleName>
    {
        /// <inheritdoc />
        protected override ModuleName Parse(string value)
        {
            // Any exception from ModuleName.Parse is wrapped by StringJsonConverter.ReadJson into
            // a JsonSerializationException.
            return ModuleName.Parse(value);
        }
    }
}

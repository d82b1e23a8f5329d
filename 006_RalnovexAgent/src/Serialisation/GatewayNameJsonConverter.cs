/*
 * Builds GatewayName from JSON text through the validating constructor, which throws
 * ArgumentException on a bad name.
 */
namespace Ralnovex.Agent.Serialisation
{
    public sealed class GatewayNameJsonConverter : StringJsonConverter<GatewayName>
    {
        protected override GatewayName Parse(string value)
        {
            return new GatewayName(value);
        }
    }
}

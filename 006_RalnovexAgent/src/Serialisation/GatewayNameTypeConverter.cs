/*
 * Supplies GatewayName's validating constructor as the parse step of the shared name type
 * converter.
 */
namespace Ralnovex.Agent.Serialisation
{
    public sealed class GatewayNameTypeConverter : MessageEndpointNameTypeConverter<GatewayName>
    {
        protected override GatewayName Parse(string value)
        {
            return new GatewayName(value);
        }
    }
}

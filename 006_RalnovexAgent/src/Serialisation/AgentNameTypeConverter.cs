/*
 * Gives the shared name type converter AgentName's validating constructor as its parse step.
 */
namespace Ralnovex.Agent.Serialisation
{
    public sealed class AgentNameTypeConverter : MessageEndpointNameTypeConverter<AgentName>
    {
        protected override AgentName Parse(string value)
        {
            return new AgentName(value);
        }
    }
}

/*
 * Builds AgentName through its validating constructor, so bad text throws ArgumentException rather
 * than FormatException.
 */
namespace Ralnovex.Agent.Serialisation
{
    public sealed class AgentNameJsonConverter : StringJsonConverter<AgentName>
    {
        protected override AgentName Parse(string value)
        {
            return new AgentName(value);
        }
    }
}

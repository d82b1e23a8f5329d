/*
 * Cloud agent subtype, chosen by JsonSubtypes when AgentType is Cloud; it adds no fields to Agent.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public sealed class CloudAgent : Agent
    {
    }
}

/*
 * Serializable message identifying one command solely by its inherited CommandId.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Shell.Contracts.Agent
{
    [DataContract]
    public class CommandStatusRequest : CommandMessage
    {
    }
}

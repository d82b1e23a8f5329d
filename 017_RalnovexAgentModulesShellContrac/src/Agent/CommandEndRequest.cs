/*
 * Serializable message whose only content is the CommandId inherited from CommandMessage.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Shell.Contracts.Agent
{
    [DataContract]
    public class CommandEndRequest : CommandMessage
    {
    }
}

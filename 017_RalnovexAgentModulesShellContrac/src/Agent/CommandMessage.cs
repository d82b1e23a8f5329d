/*
 * Abstract serializable base that gives every derived message a CommandId string.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.Shell.Contracts.Agent
{
    [DataContract]
    public abstract class CommandMessage
    {
        [DataMember]
        public string CommandId { get; set; }
    }
}

/*
 * Adds a serialized Target string to the inherited timeout and agent name for ping calls.
 */
using System;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts.Commands
{
    [Serializable]
    [DataContract]
    public class PingRequest : AgentRequest
    {
        [DataMember]
        public string Target { get; set; }
    }
}

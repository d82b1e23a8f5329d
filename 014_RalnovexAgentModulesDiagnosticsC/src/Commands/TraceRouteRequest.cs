/*
 * Same shape as PingRequest, but a distinct type used as the TraceRouteAsync argument.
 */
using System;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts.Commands
{
    [Serializable]
    [DataContract]
    public class TraceRouteRequest : AgentRequest
    {
        [DataMember]
        public string Target { get; set; }
    }
}

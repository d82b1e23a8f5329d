using System.Runtime.Serialization;
using Ralnovex.Agent.Security;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Messenger
{
    /// <summary>
    /// A data-transfer object that binds an agent to a gateway and the web-service that
    /// the gateway exposes.
    /// </summary>
    [DataContract]
    public class AgentActivation
    {
        /// <summary>
        /// AgentName, ActivationCode and the other members are exchanged through this data
        /// contract.
        /// </summary>
        [DataMember]
        public AgentName AgentName { get; set; }
        
        [DataMember]
        public string FriendlyName { get; set; }

        [DataMember]
        public ActivationCode ActivationCode { get; set; }

        [DataMember]
        public string ServiceUrl { get; set; }
    }
}

using System;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    /// <summary>
    /// Common response object for all Agent responses
    /// </summary>
    [Serializable]
    [DataContract]
    public class AgentResponse
    {
        /// <summary>
        /// Shared by all responses; derived responses carry their payload alongside this message.
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }
    }
}

/*
 * Base request holding a timeout and agent name, inherited by every request contract shown.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    /// <summary>
    /// Common request object for all Agent requests
    /// </summary>
    [Serializable]
    [DataContract]
    public class AgentRequest
    {
        /// <summary>
        /// Range allows zero up to TimeSpan.MaxValue, so only negative timeouts fail validation.
        /// </summary>
        [Range(typeof(TimeSpan), "00:00:00", "10675199.02:48:05.4775807")]
        [DataMember]
        public TimeSpan Timeout { get; set; }

        [DataMember]
        public AgentName AgentName { get; set; }
    }
}

/*
 * Serializable record tying a tech test response to the agent and device it concerns, with all
 * three parts marked Required.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    [Serializable]
    [DataContract]
    public class TechTest
    {
        [Required]
        [DataMember]
        public AgentInformation AgentInformation { get; set; }

        [Required]
        [DataMember]
        public DeviceInformation DeviceInformation { get; set; }

        /// <summary>
        /// Through SnmpResponse&lt;TechTestRequest&gt; this also carries the request that produced
        /// it.
        /// </summary>
        [Required]
        [DataMember]
        public TechTestResponse Response { get; set; }
    }
}

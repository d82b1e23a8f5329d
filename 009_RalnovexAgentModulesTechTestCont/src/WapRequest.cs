using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// Request for wireless access point data.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class WapRequest : SnmpRequest
    {
        /// <summary>
        /// Optional bool (default true) if the WAP clients should be included. 
        /// </summary>
        [DataMember(IsRequired = false)]
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IncludeClients { get; set; }
    }
}

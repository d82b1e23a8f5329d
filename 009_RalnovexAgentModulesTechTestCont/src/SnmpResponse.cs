using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// Represents an SNMP response from a query server.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SnmpResponse
    {
        /// <summary>
        /// Gets or sets the status of the last DNS query used.
        /// </summary>
        [EnumDataType(typeof(DnsStatus))]
        [DataMember]
        public DnsStatus DnsStatus { get; set; }

        /// <summary>
        /// Gets or sets the error description if any.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Error { get; set; }

        /// <summary>
        /// Gets or sets the version of the SNMP protocol that was used.
        /// </summary>
        [DataMember]
        [Range(minimum: 0, maximum: 3)]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the user who requested this diagnostic information.
        /// </summary>
        [DataMember]
        public string Requestor { get; set; }
    }
}

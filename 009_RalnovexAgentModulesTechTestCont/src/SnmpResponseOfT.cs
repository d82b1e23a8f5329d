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
    public class SnmpResponse<T> : SnmpResponse
       where T : SnmpRequest
    {
        /// <summary>
        /// Gets or sets the request used to build this result.
        /// </summary>
        [Required]
        [DataMember]
        public T Request { get; set; }
    }
}

using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// Base for every request sent to the module. The Range and Required attributes are enforced
    /// only where DataAnnotations validation is run.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SnmpRequest
    {
        /// <summary>
        /// Gets or sets the address of the device. This can either be a DNS name or IP address
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the name of the agent doing the querying.
        /// </summary>
        [DataMember]
        public AgentName AgentName { get; set; }

        /// <summary>
        /// Gets or sets the UDP port used for SNMP queries. Typically this value is 161.
        /// </summary>
        [DataMember]
        [Range(minimum: 1, maximum: 65535)]
        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the preffered SNMP protocol version. Valid values are 1,2, or 3.
        /// </summary>
        [DataMember]
        [Range(minimum: 1, maximum: 3)]
        public int PreferredSnmpVersion { get; set; }

        /// <summary>
        /// Gets or sets the SNMP read community string used for SNMP versions 1 and 2c.
        /// </summary>
        [DataMember]
        public string ReadCommunityString { get; set; }

        /// <summary>
        /// Gets or sets the security protocol to use for reading methods.
        /// </summary>
        [DataMember]
        public Security ReadSecurity { get; set; }

        /// <summary>
        /// Gets or sets the SNMP timeout value. This is the time allowed for each SNMP get attempt.
        /// </summary>
        [DataMember]
        [Range(typeof(TimeSpan), "00:00:00", "1.00:00:00")]
        public TimeSpan SnmpTimeout { get; set; }

        /// <summary>
        /// Gets or sets the SNMP retry value. This is the number times to attemp a method on an SNMP failure.
        /// </summary>
        [DataMember]
        [Range(minimum: 0, maximum: int.MaxValue)]
        public int SnmpRetries { get; set; }

        /// <summary>
        /// Gets or sets the maximum amount of time to wait for a SNMP request to complete.
        /// </summary>
        [DataMember]
        [Range(typeof(TimeSpan), "00:00:00", "10675199.02:48:05.4775807")]
        public TimeSpan Timeout { get; set; }

        /// <summary>
        ///SNMP Versions 1 and 2c don't have a authentication scheme, so we are using community strings
        /// similar to a password as a simple security mechanism.  Community strings are sent in plain
        /// text. This is the community string required for SNMP setting (write) operations.
        /// </summary>
        [DataMember]
        public string WriteCommunityString { get; set; }

        /// <summary>
        /// Gets or sets the miniumn security required for SNMP device write requests.
        /// </summary>
        [DataMember]
        public Security WriteSecurity { get; set; }

        /// <summary>
        /// The username of the client who issued the request.
        /// </summary>
        [DataMember]
        public string Requestor { get; set; }

        /// <summary>
        /// The proxy information for this SNMP Request; null if the SNMP Request should not use the proxy
        /// </summary>
        [DataMember(IsRequired = false)]
        public SnmpProxyData ProxyInfo { get; set; }
    }
}

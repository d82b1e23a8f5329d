/*
 * Result of a tech test: it inherits DNS status, error, SNMP version, requestor and the
 * originating TechTestRequest, and adds interfaces, system information, optional access points, IP
 * SLA data, a switch flag and a default gateway.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// KnownType entries let the data contract serializer accept List instances as the concrete
    /// values behind the IList properties.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(List<NetworkInterface>))]
    [KnownType(typeof(List<Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility.RtvWirelessAccessPoint>))]
    public sealed class TechTestResponse : SnmpResponse<TechTestRequest>
    {
        /// <summary>
        /// List of Wireless access points
        /// </summary>
        [DataMember(IsRequired = false)]
        public IList<Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility.RtvWirelessAccessPoint> AccessPoints { get; set; }

        [DataMember]
        [Required]
        public IList<NetworkInterface> Interfaces { get; set; }

        [DataMember(IsRequired = false)]
        public IpslaInformation IpslaInformation { get; set; }

        /// <summary>
        /// Optional member; when absent from the message it deserializes as false.
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool IsSwitch { get; set; }

        [DataMember]
        [Required]
        public SystemInformation SystemInformation { get; set; }

        [DataMember]
        public string DefaultGateway { get; set; }
    }
}

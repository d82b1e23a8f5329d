/*
 * Response to a WAP request, holding the base SNMP response fields, the originating WapRequest and
 * an optional list of wireless access points.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// KnownType lets a List of access points be serialized behind the IList property.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(List<Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility.RtvWirelessAccessPoint>))]
    public sealed class WapResponse : SnmpResponse<WapRequest>
    {
        /// <summary>
        /// List of Wireless access points
        /// </summary>
        [DataMember(IsRequired = false)]
        public IList<Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility.RtvWirelessAccessPoint> AccessPoints { get; set; }
    }
}

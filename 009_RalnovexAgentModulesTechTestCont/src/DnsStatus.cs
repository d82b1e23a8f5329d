using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// How the request address was resolved before the SNMP query.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum DnsStatus
    {
        /// <summary>
        /// The DNS query status is not known
        /// </summary>
        [EnumMember]
        Unknown = 0,

        /// <summary>
        /// The address provided is already an IP address, and resolution was not necessary.
        /// </summary>
        [EnumMember]
        NotUsed = 1,

        /// <summary>
        /// Successfully resolved the address.
        /// </summary>
        [EnumMember]
        Success = 2,

        /// <summary>
        /// Failed to resolve the address.
        /// </summary>
        [EnumMember]
        Fail = 3
    }
}

using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Modules.TechTest.Contracts
{
    /// <summary>
    /// Describes a specific IP address on an Network interface. This address can either be an IPv4 or 
    /// IPv6 address.
    /// </summary>
    [Serializable]
    [DataContract]
    [DebuggerDisplay("({InterfaceIndex}) Address: {Address,nq}")]
    public sealed class IPAddressEntry
    {
        /// <summary>
        /// Gets or sets the index that this <see cref="IPAddress"/> came from.
        /// </summary>
        public IPAddress Index { get; set; }

        /// <summary>
        /// Gets or sets the address for this entry.
        /// </summary>
        [DataMember]
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets an index value that identifies the interface table entry associated with
        /// this address.
        /// </summary>
        [DataMember]
        public int InterfaceIndex { get; set; }

        /// <summary>
        /// Gets or sets the subnet mask for this entry.
        /// </summary>
        [DataMember]
        public string SubnetMask { get; set; }
    }
}

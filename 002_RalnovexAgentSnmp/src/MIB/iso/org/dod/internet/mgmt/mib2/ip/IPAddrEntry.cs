/*
 * Describes one row of the MIB-II ipAddrTable (1.3.6.1.2.1.4.20): each property is tagged with its
 * column OID, and the row is keyed by an IPv4 address.
 */
using System;
using System.Net;

namespace Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.mgmt.mib2.ip {
    [System.Diagnostics.DebuggerDisplay("[{InterfaceIndex}] Address: {Address,nq}")]
    [Table("1.3.6.1.2.1.4.20")]
    [System.ComponentModel.DisplayName("ipAddrEntry")]
    public sealed class IPAddrEntry {
        /// <summary>
        /// Length = 4 declares a four-part index, one part per octet of the IPv4 address that keys
        /// the row.
        /// </summary>
        [TableIndex(Length = 4)]
        public IPAddress Index {
            get;
            set;
        }

        [Oid("1.3.6.1.2.1.4.20.1.1")]
        [System.ComponentModel.DisplayName("ipAdEntAddr")]
        public string Address {
            get;
            set;
        }

        [Oid("1.3.6.1.2.1.4.20.1.2")]
        [System.ComponentModel.DisplayName("ipAdEntIfIndex")]
        public int InterfaceIndex {
            get;
            set;
        }

        [Oid("1.3.6.1.2.1.4.20.1.3")]
        [System.ComponentModel.DisplayName("ipAdEntNetMask")]
        public string SubnetMask {
            get;
            set;
        }
    }
}

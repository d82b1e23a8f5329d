/*
 * Row classes for four Aruba AP tables: access points, clients, radios and WLANs, each tagged with
 * its table and column OIDs. Access point and client rows are keyed by a 6-byte MAC address. Radio
 * and WLAN rows use 7-part keys. RadioEntry also derives a channel number from the raw radio
 * channel column, so callers can read the channel without unpacking the raw value themselves.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.priv.enterprise.aruba.arubaEnterpriseMibModules.arubaAp.aiEnterpriseMibModules {
    [Table("1.3.6.1.4.1.14823.2.3.3.1.2.1.1")]
    [System.Diagnostics.DebuggerDisplay("{Name,nq} {MacAddress,nq}")]
    [System.ComponentModel.DisplayName("aiAccessPointEntry")]
    public sealed class AccessPointEntry {
        /// <summary>
        /// With no Length given, the index is the access point's MAC address.
        /// </summary>
        [TableIndex]
        public PhysicalAddress Index {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.1.1.1")]
        [System.ComponentModel.DisplayName("aiAPMACAddress")]
        public PhysicalAddress MacAddress {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.1.1.2")]
        [System.ComponentModel.DisplayName("aiAPName")]
        public string Name {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.1.1.4")]
        [System.ComponentModel.DisplayName("aiAPSerialNum")]
        public string SerialNumber {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.1.1.6")]
        [System.ComponentModel.DisplayName("aiAPModelName")]
        public string ModelName {
            get;
            set;
        }
    }

    [Table("1.3.6.1.4.1.14823.2.3.3.1.2.4")]
    [System.Diagnostics.DebuggerDisplay("{MacAddress,nq} {IPAddress,nq} {Name,nq}")]
    [System.ComponentModel.DisplayName("aiClientEntry")]
    public sealed class ClientEntry {
        [TableIndex]
        public PhysicalAddress Index {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.4.1.1")]
        [System.ComponentModel.DisplayName("aiClientMACAddress")]
        public PhysicalAddress MacAddress {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.4.1.2")]
        [System.ComponentModel.DisplayName("aiClientWlanMACAddress")]
        public PhysicalAddress WlanMacAddress {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.4.1.3")]
        [System.ComponentModel.DisplayName("aiClientIPAddress")]
        public IPAddress IPAddress {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.4.1.5")]
        [System.ComponentModel.DisplayName("aiClientName")]
        public string Name {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.4.1.7")]
        [System.ComponentModel.DisplayName("aiClientSnr")]
        public int SignalNoiseRatio {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.4.1.9")]
        [System.ComponentModel.DisplayName("aiClientTxDataBytes")]
        public long TransmittedBytes {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.4.1.13")]
        [System.ComponentModel.DisplayName("aiClientRxDataBytes")]
        public long ReceivedBytes {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.4.1.16")]
        [System.ComponentModel.DisplayName("aiClientUptime")]
        public TimeSpan Uptime {
            get;
            set;
        }
    }

    [Table("1.3.6.1.4.1.14823.2.3.3.1.2.2")]
    [System.Diagnostics.DebuggerDisplay("{AccessPointMacAddress,nq} {Channel,nq} ")]
    [System.ComponentModel.DisplayName("aiRadioEntry")]
    public sealed class RadioEntry {
        /// <summary>
        /// Holds the raw column value exactly as received, while the derived Channel is exposed
        /// separately.
        /// </summary>
        private int radioChannel;

        /// <summary>
        /// The index has seven parts and is held as a PhysicalAddress.
        /// </summary>
        [TableIndex(Length = 7)]
        public PhysicalAddress Index {
            get;
            set;
        }

        /// <summary>
        /// Derived only through the RadioChannel setter and has no OID of its own.
        /// </summary>
        public int Channel {
            get;
            private set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.2.1.1")]
        [System.ComponentModel.DisplayName("aiRadioAPMacAddress")]
        public PhysicalAddress AccessPointMacAddress {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.2.1.3")]
        [System.ComponentModel.DisplayName("aiRadioMACAddress")]
        public PhysicalAddress MacAddress {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.2.1.4")]
        [System.ComponentModel.DisplayName("aiRadioChannel")]
        public int RadioChannel {
            get {
                return radioChannel;
            }
            set {
                radioChannel = value;
                // Only the lowest byte is kept. Example: a raw value of 0x0106 gives Channel 6,
                // and 0x0124 gives 36. Anything above the low byte is dropped.
                Channel = radioChannel & 0x000000ff;
            }
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.2.1.8")]
        [System.ComponentModel.DisplayName("aiRadioUtilization64")]
        public int Utilization64SecondAverage {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.2.1.20")]
        [System.ComponentModel.DisplayName("aiRadioStatus")]
        public RadioStatus Status {
            get;
            set;
        }
    }

    [Table("1.3.6.1.4.1.14823.2.3.3.1.2.3")]
    [System.Diagnostics.DebuggerDisplay("{MacAddress,nq} {AccessPointMacAddress,nq} {Essid,nq}")]
    [System.ComponentModel.DisplayName("aiWlanEntry")]
    public sealed class WlanEntry {
        /// <summary>
        /// Unlike the radio table, this 7-part index is kept as raw uint components instead of a
        /// PhysicalAddress.
        /// </summary>
        [TableIndex(Length = 7)]
        public uint[] Index {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.3.1.1")]
        [System.ComponentModel.DisplayName("aiWlanAPMACAddress")]
        public PhysicalAddress AccessPointMacAddress {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.3.1.3")]
        [System.ComponentModel.DisplayName("aiWlanESSID")]
        public string Essid {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14823.2.3.3.1.2.3.1.4")]
        [System.ComponentModel.DisplayName("aiWlanMacAddress")]
        public PhysicalAddress MacAddress {
            get;
            set;
        }
    }
}

/*
 * Row classes for five Airespace bsnWireless tables: access points, access point radio interfaces,
 * interface load parameters, mobile stations and mobile station statistics, each tagged with its
 * table and column OIDs. Most rows are keyed by a MAC address. Interface rows use a 7-byte key:
 * the access point MAC followed by one slot byte. AccessPointInterfaceEntry splits that key into a
 * MAC and a slot. MobileStationEntry builds the same 7-byte form from its own access point MAC and
 * slot columns. As a result, a station's AccessPointInterfaceIndex can be compared with an
 * interface row's Index to find the radio the station is using.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.priv.enterprise.airespace.bsnWireless {
    [Table("1.3.6.1.4.1.14179.2.2.1")]
    [System.Diagnostics.DebuggerDisplay("{Name,nq} {MacAddress,nq}")]
    [System.ComponentModel.DisplayName("bsnAPEntry")]
    public sealed class AccessPointEntry {
        /// <summary>
        /// With no Length given, the index is the access point's 6-byte MAC address.
        /// </summary>
        [TableIndex]
        public PhysicalAddress Index {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.2.1.1.1")]
        [System.ComponentModel.DisplayName("bsnAPDot3MacAddress")]
        public PhysicalAddress MacAddress {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.2.1.1.3")]
        [System.ComponentModel.DisplayName("bsnAPName")]
        public string Name {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.2.1.1.4")]
        [System.ComponentModel.DisplayName("bsnAPLocation")]
        public string Location {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.2.1.1.16")]
        [System.ComponentModel.DisplayName("bsnAPModel")]
        public string Model {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.2.1.1.17")]
        [System.ComponentModel.DisplayName("bsnAPSerialNumber")]
        public string SerialNumber {
            get;
            set;
        }
    }

    [Table("1.3.6.1.4.1.14179.2.2.2")]
    [System.ComponentModel.DisplayName("bsnAPIfEntry")]
    public sealed class AccessPointInterfaceEntry {
        private PhysicalAddress index;

        /// <summary>
        /// The 7-part key is the 6-byte access point MAC followed by a slot byte, the same layout
        /// MobileStationEntry rebuilds.
        /// </summary>
        [TableIndex(Length = 7)]
        public PhysicalAddress Index {
            get {
                return index;
            }
            // Setting the index is the only way AccessPointMacAddress and Slot get values, so they
            // always follow the last index assigned.
            set {
                index = value;
                if (index == null) {
                    AccessPointMacAddress = null;
                    return;
                }

                var bytes = index.GetAddressBytes();
                // Example: the key 00-11-22-33-44-55-01 gives AccessPointMacAddress
                // 00-11-22-33-44-55 and Slot 1. Because Slot comes from a single byte, it is
                // always between 0 and 255.
                if (bytes.Length == 7) {
                    var addressBytes = new byte[6];
                    Array.Copy(bytes, addressBytes, 6);
                    AccessPointMacAddress = new PhysicalAddress(addressBytes);
                    Slot = Convert.ToInt32(bytes[6]);
                } else {
                    AccessPointMacAddress = null;
                    Slot = null;
                }
            }
        }

        [Oid("1.3.6.1.4.1.14179.2.2.2.1.4")]
        [System.ComponentModel.DisplayName("bsnAPIfPhyChannelNumber")]
        public int Channel {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.2.2.1.12")]
        [System.ComponentModel.DisplayName("bsnAPIfOperStatus")]
        public AccessPointInterfaceOperationalStatus OperationalStatus {
            get;
            set;
        }

        /// <summary>
        /// Derived from Index and has no OID, so it is never read from the agent directly.
        /// </summary>
        public PhysicalAddress AccessPointMacAddress {
            get;
            private set;
        }

        public int? Slot {
            get;
            private set;
        }
    }

    [Table("1.3.6.1.4.1.14179.2.2.13")]
    [System.ComponentModel.DisplayName("bsnAPIfLoadParametersEntry")]
    public sealed class AccessPointInterfaceLoadParametersEntry {
        /// <summary>
        /// Uses the same 7-byte MAC-plus-slot key as the interface table, but the key is not split
        /// into parts here.
        /// </summary>
        [TableIndex(Length = 7)]
        public PhysicalAddress Index {
            get;
            set;
        }
        
        [Oid("1.3.6.1.4.1.14179.2.2.13.1.3")]
        [System.ComponentModel.DisplayName("bsnAPIfLoadChannelUtilization")]
        public int ChannelUtilization {
            get;
            set;
        }
    }

    [Table("1.3.6.1.4.1.14179.2.1.4")]
    [System.Diagnostics.DebuggerDisplay("{Ssid,nq} {IPAddress,nq} {UserName,nq}")]
    [System.ComponentModel.DisplayName("bsnMobileStationEntry")]
    public sealed class MobileStationEntry {
        /// <summary>
        /// Backing fields let the AccessPointMacAddress and Slot setters recompute the derived
        /// interface key each time either value changes.
        /// </summary>
        private PhysicalAddress accessPointMacAddress;
        private int? slot;

        [TableIndex]
        public PhysicalAddress Index {
            get;
            set;
        }

        /// <summary>
        /// Rebuilt from AccessPointMacAddress and Slot, not read from the agent. It stays null
        /// until both have been set, whichever is set first.
        /// </summary>
        public PhysicalAddress AccessPointInterfaceIndex {
            get;
            private set;
        }

        [Oid("1.3.6.1.4.1.14179.2.1.4.1.1")]
        [System.ComponentModel.DisplayName("bsnMobileStationMacAddress")]
        public PhysicalAddress MacAddress {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.1.4.1.2")]
        [System.ComponentModel.DisplayName("bsnMobileStationIpAddress")]
        public IPAddress IPAddress {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.1.4.1.3")]
        [System.ComponentModel.DisplayName("bsnMobileStationUserName")]
        public string UserName {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.1.4.1.4")]
        [System.ComponentModel.DisplayName("bsnMobileStationAPMacAddr")]
        public PhysicalAddress AccessPointMacAddress {
            get {
                return accessPointMacAddress;
            }
            set {
                accessPointMacAddress = value;
                SetAccessPointInterfaceIndex();
            }
        }

        [Oid("1.3.6.1.4.1.14179.2.1.4.1.5")]
        [System.ComponentModel.DisplayName("bsnMobileStationAPIfSlotId")]
        public int? Slot {
            get {
                return slot;
            }
            set {
                slot = value;
                SetAccessPointInterfaceIndex();
            }
        }

        [Oid("1.3.6.1.4.1.14179.2.1.4.1.6")]
        [System.ComponentModel.DisplayName("bsnMobileStationEssIndex")]
        public int EssIndex {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.1.4.1.7")]
        [System.ComponentModel.DisplayName("bsnMobileStationSsid")]
        public string Ssid {
            get;
            set;
        }

        /// <summary>
        /// Example: the MAC 00-11-22-33-44-55 with slot 1 produces 00-11-22-33-44-55-01, the same
        /// value AccessPointInterfaceEntry.Index holds for that radio.
        /// </summary>
        private void SetAccessPointInterfaceIndex() {
            // If either part is missing, the key is cleared so it never holds a half-built or
            // out-of-date value.
            if (AccessPointMacAddress == null || Slot == null) {
                AccessPointInterfaceIndex = null;
                return;
            }

            var macBytes = AccessPointMacAddress.GetAddressBytes();
            var slotBytes = new byte[] { (byte)Slot.Value };
            var indexBytes = macBytes.Concat(slotBytes).ToArray();
            AccessPointInterfaceIndex = new PhysicalAddress(indexBytes);
        }
    }

    [Table("1.3.6.1.4.1.14179.2.1.6")]
    [System.ComponentModel.DisplayName("bsnMobileStationStatsEntry")]
    public sealed class MobileStationStatsEntry {
        /// <summary>
        /// Statistics rows are keyed by the station's MAC address, as mobile station rows are, so
        /// the two tables can be joined on Index.
        /// </summary>
        [TableIndex]
        public PhysicalAddress Index {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.1.6.1.2")]
        [System.ComponentModel.DisplayName("bsnMobileStationBytesReceived")]
        public long BytesReceived {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.1.6.1.3")]
        [System.ComponentModel.DisplayName("bsnMobileStationBytesSent")]
        public long BytesSent {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.14179.2.1.6.1.26")]
        [System.ComponentModel.DisplayName("bsnMobileStationSnr")]
        public int SignalNoiseRatio {
            get;
            set;
        }
    }
}

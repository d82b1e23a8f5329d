/*
 * Holds one row of the SNMP ifEntry table: its index and five columns. Each column is tied by an
 * attribute to the table's OID extended by .1 and the column number, so ifDescr's OID is
 * 1.3.6.1.2.1.2.2 plus .1.2.
 */
using Ralnovex.Agent.Modules.TechTest.Contracts;

namespace Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.mgmt.mib2.interfaces {
    [System.Diagnostics.DebuggerDisplay("[{Index}] {Description,nq}")]
    [Table("1.3.6.1.2.1.2.2")]
    [System.ComponentModel.DisplayName("ifEntry")]
    public sealed class InterfaceEntry {
        [TableIndex]
        public int Index {
            get;
            set;
        }

        [Oid("1.3.6.1.2.1.2.2.1.2")]
        [System.ComponentModel.DisplayName("ifDescr")]
        public string Description {
            get;
            set;
        }

        /// <summary>
        /// Type, AdminStatus and OperationalStatus use enums from the TechTest contracts rather
        /// than raw integers.
        /// </summary>
        [Oid("1.3.6.1.2.1.2.2.1.3")]
        [System.ComponentModel.DisplayName("ifType")]
        public InterfaceType Type {
            get;
            set;
        }

        /// <summary>
        /// Speed is an unsigned 32-bit value, so it cannot hold anything above 4,294,967,295.
        /// </summary>
        [Oid("1.3.6.1.2.1.2.2.1.5")]
        [System.ComponentModel.DisplayName("ifSpeed")]
        public uint Speed {
            get;
            set;
        }

        [Oid("1.3.6.1.2.1.2.2.1.7")]
        [System.ComponentModel.DisplayName("ifAdminStatus")]
        public InterfaceAdminStatus AdminStatus {
            get;
            set;
        }

        [Oid("1.3.6.1.2.1.2.2.1.8")]
        [System.ComponentModel.DisplayName("ifOperStatus")]
        public InterfaceOperationalStatus OperationalStatus {
            get;
            set;
        }
    }
}

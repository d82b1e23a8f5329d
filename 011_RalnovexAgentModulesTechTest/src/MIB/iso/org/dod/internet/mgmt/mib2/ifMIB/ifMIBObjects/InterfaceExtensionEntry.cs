/*
 * Holds one row of the SNMP table named ifXEntry: the row index plus the ifName and ifAlias
 * columns, each tied to its OID by an attribute.
 */
namespace Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.mgmt.mib2.ifMIB.ifMIBObjects {
    [System.Diagnostics.DebuggerDisplay("[{Index}] {Name,nq} {Alias,nq}")]
    [Table("1.3.6.1.2.1.31.1.1")]
    [System.ComponentModel.DisplayName("ifXEntry")]
    public sealed class InterfaceExtensionEntry {
        /// <summary>
        /// The index comes from the row itself, not from a column OID.
        /// </summary>
        [TableIndex]
        public int Index {
            get;
            set;
        }

        [Oid("1.3.6.1.2.1.31.1.1.1.1")]
        [System.ComponentModel.DisplayName("ifName")]
        public string Name {
            get;
            set;
        }

        [Oid("1.3.6.1.2.1.31.1.1.1.18")]
        [System.ComponentModel.DisplayName("ifAlias")]
        public string Alias {
            get;
            set;
        }
    }
}

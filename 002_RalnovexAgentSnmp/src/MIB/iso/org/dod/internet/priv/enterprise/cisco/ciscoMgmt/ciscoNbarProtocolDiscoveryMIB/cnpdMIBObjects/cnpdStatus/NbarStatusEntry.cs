/*
 * Describes one row of the Cisco NBAR protocol discovery status table, keyed by an integer index
 * and holding the enabled flag and the last update time.
 */
using System;

namespace Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.priv.enterprise.cisco.ciscoMgmt.ciscoNbarProtocolDiscoveryMIB.cnpdMIBObjects.cnpdStatus {
    [Table("1.3.6.1.4.1.9.9.244.1.1.1.1")]
    [System.ComponentModel.Description("cnpdStatusEntry")]
    [System.Diagnostics.DebuggerDisplay("[{Index}] Enabled: {Enabled} LastUpdateTime {LastUpdateTime}")]
    public class NbarStatusEntry {
        [TableIndex]
        public int Index {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.9.9.244.1.1.1.1.1")]
        [System.ComponentModel.DisplayName("cnpdStatusPdEnable")]
        public bool Enabled {
            get;
            set;
        }

        [Oid("1.3.6.1.4.1.9.9.244.1.1.1.1.2")]
        [System.ComponentModel.DisplayName("cnpdStatusLastUpdateTime")]
        public TimeSpan LastUpdateTime {
            get;
            set;
        }
    }
}

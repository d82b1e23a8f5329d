/*
 * Interface states; Down is 1 and Up is 2.
 */
namespace Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.priv.enterprise.airespace.bsnWireless {
    /// <summary>
    /// bsnAPIfOperStatus.
    /// </summary>
    public enum AccessPointInterfaceOperationalStatus {
        Down = 1,
        Up = 2
    }
}

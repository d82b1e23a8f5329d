/*
 * Radio states; Up is 1 and Down is 2, the reverse of AccessPointInterfaceOperationalStatus.
 */
namespace Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.priv.enterprise.aruba.arubaEnterpriseMibModules.arubaAp.aiEnterpriseMibModules {
    /// <summary>
    /// aiRadioStatus.
    /// </summary>
    public enum RadioStatus {
        Up = 1,
        Down = 2
    }
}

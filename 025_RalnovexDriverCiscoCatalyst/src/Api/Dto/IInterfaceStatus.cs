/*
 * Read-only view of one interface's state. VEdgeInterfaceStatus implements it, so callers can
 * handle interface records through one shape whatever type backs them.
 */
namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    public interface IInterfaceStatus
    {
        AfType AfType { get; }
        long IfIndex { get; }
        string IfName { get; }
        IfOperStatus IfOperStatus { get; }
        IfAdminStatus IfAdminStatus { get; }
        string InterfaceType { get; }
        string IpAddress { get; }
        string Ipv6Address { get; }
        PortType PortType { get; }
        double? SpeedMbps { get; }
        string VDeviceDataKey { get; }
        string VDeviceName { get; }
        string VpnId { get; }
        /// <summary>
        /// VEdgeInterfaceStatus returns true here for every record.
        /// </summary>
        bool IsValidIpAddress { get; }
        long LastUpdated { get; }
    }
}

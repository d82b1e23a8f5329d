/*
 * Holds the fixed values used by the Meraki DTOs. Device status and SNMP access are numeric enums.
 * Product types and uplink states are string constants. The VPN tunnel enums use EnumMember
 * attributes to map each member to the lowercase text the API uses. Each tunnel enum begins with a
 * None member that has no EnumMember text and, as its first member, equals 0.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    // https://developer.cisco.com/meraki/api/#!get-organization-devices-availabilities-change-history
    public enum DeviceStatus
    {
        /// <summary>
        /// Being 0, Unknown is also the value of any DeviceStatus field never assigned.
        /// </summary>
        Unknown = 0,

        // ReSharper disable once UnusedMember.Global
        Online = 1,

        // ReSharper disable once UnusedMember.Global
        Offline = 2,

        Dormant = 3,

        Alerting = 4
    }

    public enum NetworkSnmpAccess
    {
        /// <summary>
        /// None equals 0, so it is also what an unset field holds.
        /// </summary>
        None = 0,
        Community = 1,
        Users = 2
    }

    // https://developer.cisco.com/meraki/api/#!get-organization-devices-availabilities-change-history
    public static class ProductType
    {
        // ReSharper disable InconsistentNaming
        public const string Unknown = "unknown";
        /// <summary>
        /// These are plain strings, not an enum, so they can go straight into the string arrays
        /// passed as productTypes filters.
        /// </summary>
        public const string Wireless = "wireless";
        public const string Appliance = "appliance";
        public const string Switch = "switch";
        public const string SystemsManager = "systemsManager";
        public const string CellularGateway = "cellularGateway";
        public const string Camera = "camera";
        public const string Sensor = "sensor";
        // ReSharper restore InconsistentNaming
    }

    // https://developer.cisco.com/meraki/api-v1/#!get-organization-appliance-vpn-statuses
    public enum TunnelDeviceStatus
    {
        None,

// ReSharper disable InconsistentNaming
        [EnumMember(Value = "online")]
        Online,

        [EnumMember(Value = "alerting")]
        Alerting
        // ReSharper restore InconsistentNaming
    }

    // https://developer.cisco.com/meraki/api-v1/#!get-organization-appliance-vpn-statuses
    // ReSharper disable InconsistentNaming
    public enum TunnelModeStatus
    {
        /// <summary>
        /// None is the 0 default, so any TunnelModeStatus field never set reads as None.
        /// </summary>
        None,

        [EnumMember(Value = "spoke")]
        Spoke,

        [EnumMember(Value = "hub")]
        Hub
        // ReSharper restore InconsistentNaming
    }

    // https://developer.cisco.com/meraki/api-v1/#!get-organization-appliance-vpn-statuses
    public enum TunnelReachability
    {
        None,

// ReSharper disable InconsistentNaming
        [EnumMember(Value = "unknown")]
        Unknown,

        [EnumMember(Value = "reachable")]
        Reachable,

        [EnumMember(Value = "unreachable")]
        Unreachable
        // ReSharper restore InconsistentNaming
    }

    // https://developer.cisco.com/meraki/api/#!get-organization-appliance-uplink-statuses
    public static class UplinkStatus
    {
        // ReSharper disable InconsistentNaming
        public const string Unknown = "unknown";
        /// <summary>
        /// This is the only value containing a space, so any text built or matched against it must
        /// keep that space.
        /// </summary>
        public const string NotConnected = "not connected";
        public const string Down = "down";
        public const string Failed = "failed";
        public const string Ready = "ready";
        public const string Active = "active";
        // ReSharper restore InconsistentNaming
    }
}

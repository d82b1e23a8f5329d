/*
 * vEdge implementation of IInterfaceStatus, deserialized with Newtonsoft.Json. Most members map
 * straight from hyphenated JSON keys, while a few are fixed values or are left for code to fill in
 * after deserialization.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Ralnovex.Driver.CiscoCatalyst;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    /// <summary>
    /// The debugger shows the data key, port type and speed.
    /// </summary>
    [DebuggerDisplay("{" + nameof(VDeviceDataKey) + "} {" + nameof(PortType) + "} {" + nameof(SpeedMbps) + "}")]
    public sealed class VEdgeInterfaceStatus : IInterfaceStatus
    {
        /// <summary>
        /// StringEnumConverter maps JSON strings onto enum member names.
        /// </summary>
        [JsonProperty("af-type"), JsonConverter(typeof(StringEnumConverter))] public AfType AfType { get; set; }
        [JsonProperty("ifindex")] public long IfIndex { get; set; }
        [JsonProperty("ifname")] public string IfName { get; set; }
        [JsonProperty("if-oper-status"), JsonConverter(typeof(StringEnumConverter))] public IfOperStatus IfOperStatus { get; set; }
        /// <summary>
        /// Here only admin status uses the custom converter.
        /// </summary>
        [JsonProperty("if-admin-status"), JsonConverter(typeof(IfAdminStatusConverter))] public IfAdminStatus IfAdminStatus { get; set; }
        /// <summary>
        /// Not read from JSON, so it stays null unless code assigns it.
        /// </summary>
        [JsonIgnore] public string InterfaceType { get; set; }
        [JsonProperty("ip-address")] public string IpAddress { get; set; }
        [JsonProperty("ipv6-address")] public string Ipv6Address { get; set; }
        [JsonProperty("port-type"), JsonConverter(typeof(StringEnumConverter))] public PortType PortType { get; set; }
        [JsonProperty("speed-mbps")] public double? SpeedMbps { get; set; }
        [JsonProperty("vdevice-dataKey")] public string VDeviceDataKey { get; set; }
        [JsonProperty("vdevice-name")] public string VDeviceName { get; set; }

        /// <summary>
        /// Fixed at true for every vEdge record, whatever IpAddress holds.
        /// </summary>
        public bool IsValidIpAddress => true;
        /// <summary>
        /// This is an explicit implementation, so it is visible only through IInterfaceStatus and
        /// always returns "0".
        /// </summary>
        string IInterfaceStatus.VpnId => "0";
        [JsonProperty("lastupdated")] public long LastUpdated { get; set; }
    }
}

/*
 * Newtonsoft.Json binding for one interface's statistics record, keyed by hyphenated JSON names.
 * It carries the admin and oper status, receive and transmit counters, speed and timestamps.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    public sealed class InterfaceStats
    {
        // Most properties from (https://sdwan-docs.cisco.com/Product_Documentation/Command_Reference/Configuration_Commands/show_interface_statistics)

        [JsonProperty("if-admin-status"), JsonConverter(typeof(IfAdminStatusConverter))] public IfAdminStatus IfAdminStatus { get; set; }
        /// <summary>
        /// Both status fields here use custom converters, while VEdgeInterfaceStatus reads oper
        /// status with StringEnumConverter.
        /// </summary>
        [JsonProperty("if-oper-status"),  JsonConverter(typeof(IfOperStatusConverter))] public IfOperStatus IfOperStatus { get; set; }
        /// <summary>
        /// Kept as a raw long with no unit conversion here.
        /// </summary>
        [JsonProperty("lastupdated")] public long LastUpdated { get; set; }
        [JsonProperty("rx-drops")] public long RxDrops { get; set; }
        [JsonProperty("rx-errors")] public long RxErrors { get; set; }
        [JsonProperty("rx-octets")] public long RxOctets { get; set; }
        [JsonProperty("rx-packets")] public long RxPackets { get; set; }
        /// <summary>
        /// Nullable, so a missing or null speed stays null rather than becoming 0.
        /// </summary>
        [JsonProperty("speed-mbps")] public double? SpeedMbps { get; set; }
        [JsonProperty("tx-drops")] public long TxDrops { get; set; }
        [JsonProperty("tx-errors")] public long TxErrors { get; set; }
        [JsonProperty("tx-octets")] public long TxOctets { get; set; }
        [JsonProperty("tx-packets")] public long TxPackets { get; set; }
        [JsonProperty("uptime-date")] public long UptimeDate { get; set; }
        /// <summary>
        /// The key mixes hyphen and camel case and must match the payload spelling.
        /// </summary>
        [JsonProperty("vdevice-dataKey")] public string VDeviceDataKey { get; set; }
    }
}

/*
 * Holds one device row from /dataservice/device, binding hyphenated and underscored JSON names to
 * properties. DeviceType is parsed by name, while Reachability stays a raw string comparable with
 * the DeviceReachabilityStatus constants. Timestamps are kept as plain numbers.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    /// <summary>
    /// The ",nq" format specifier shows DeviceType in the debugger without quotes.
    /// </summary>
    [DebuggerDisplay("[{" + nameof(DeviceId) + "}] {" + nameof(HostName) + "} ({" + nameof(DeviceType) + ",nq})")]
    public sealed class DeviceStatus
    {
        [JsonProperty("board-serial")]
        public string BoardSerial { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("device-model")]
        public string DeviceModel { get; set; }

        [JsonProperty("device-os")]
        public string DeviceOs { get; set; }

        /// <summary>
        /// StringEnumConverter maps the text to a DeviceType member by name. Text that matches no
        /// member makes deserialization throw, which fails the whole page of devices.
        /// </summary>
        [JsonProperty("device-type"), JsonConverter(typeof(StringEnumConverter))]
        public DeviceType DeviceType { get; set; }

        [JsonProperty("host-name")]
        public string HostName { get; set; }

        [JsonProperty("local-system-ip")]
        public string LocalSystemIp { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        /// <summary>
        /// A missing site-id leaves SiteId at 0.
        /// </summary>
        [JsonProperty("site-id")]
        public long SiteId { get; set; }

        [JsonProperty("system-ip")]
        public string SystemIp { get; set; }

        [JsonProperty("total_cpu_count")]
        public int TotalCpuCount { get; set; }

        /// <summary>
        /// UptimeDate and LastUpdated are stored as raw numbers, and no time conversion happens
        /// here.
        /// </summary>
        [JsonProperty("uptime-date")]
        public long UptimeDate { get; set; }
        
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("reachability")]
        public string Reachability { get; set; }

        [JsonProperty("lastupdated")]
        public long LastUpdated { get; set; }

    }
}

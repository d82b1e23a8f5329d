/*
 * Holds the system status of one device as read by GetDeviceStatus. CPU figures arrive and stay as
 * strings, so any numeric use needs parsing. Timestamps stay raw numbers.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    public class DeviceSystemStatus
    {
        [JsonProperty("cpu_idle")]
        public string CpuIdle { get; set; }

        [JsonProperty("cpu_user")]
        public string CpuUser { get; set; }

        [JsonProperty("cpu_system")]
        public string CpuSystem { get; set; }

        [JsonProperty("lastupdated")]
        public long LastUpdated { get; set; }

        [JsonProperty("uptime-date")]
        public long UptimeDate { get; set; }
    }
}

/*
 * Holds one row of the BFDSessions state query, binding hyphenated JSON names to properties. State
 * stays a raw string, which can be compared with the up and down constants in BFDStatus.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    public class BFDSession
    {
        [JsonProperty("vdevice-name")]
        public string VdeviceName { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("system-ip")]
        public string SystemIp { get; set; }

        [JsonProperty("vdevice-host-name")]
        public string VdeviceHostName { get; set; }

        [JsonProperty("local-color")]
        public string LocalColor { get; set; }

        [JsonProperty("vdevice-dataKey")]
        public string VDeviceDataKey { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }
    }
}

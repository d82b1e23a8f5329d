/*
 * Holds one CDP neighbour record read from JSON by Newtonsoft.Json. Each property binds to the
 * camelCase key named in its JsonProperty attribute, and a key absent from the payload leaves that
 * property at its default.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class Cdp
    {
        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("capabilities")]
        public string Capabilities { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("managementAddress")]
        public string ManagementAddress { get; set; }

        /// <summary>
        /// This is a plain int, so an absent key leaves 0, the same as a reported VLAN 0, and a
        /// JSON null fails deserialization.
        /// </summary>
        [JsonProperty("nativeVlan")]
        public int NativeVlan { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("portId")]
        public string PortId { get; set; }

        [JsonProperty("systemName")]
        public string SystemName { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("vtpManagementDomain")]
        public string VtpManagementDomain { get; set; }
    }
}

/*
 * Maps for Json.NET one access point entry of the controller's access point query, with its
 * per-band channel and airtime figures.
 */
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Ralnovex.Agent.Driver.WiFi.Converters;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9.Dto
{
    /// <summary>
    /// An access point of the query/ap list.
    /// </summary>
    public sealed class DeviceDto
    {
        [JsonProperty("apMac"), JsonConverter(typeof(PhysicalAddressConverter))]
        public PhysicalAddress ApMac { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        /// <summary>
        /// Status is read by member name; text that names no DeviceState member makes
        /// deserialization throw.
        /// </summary>
        [JsonProperty("status"), JsonConverter(typeof(StringEnumConverter))]
        public DeviceState Status { get; set; }

        /// <summary>
        /// The traffic, channel and airtime figures are nullable, so an access point that omits one
        /// keeps null rather than 0.
        /// </summary>
        [JsonProperty("rx")]
        public long? Rx { get; set; }

        [JsonProperty("tx")]
        public long? Tx { get; set; }

        [JsonProperty("channel24gValue")]
        public int? Channel24GValue { get; set; }

        [JsonProperty("channel50gValue")]
        public int? Channel50GValue { get; set; }

        [JsonProperty("airtime24g")]
        public int? Airtime24G { get; set; }

        [JsonProperty("airtime5g")]
        public int? Airtime5G { get; set; }
    }
}

using System.Net.NetworkInformation;
using Ralnovex.Agent.Driver.WiFi.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto
{
    /// <summary>
    ///     Received in the response to the controllers 'stat' endpoint.
    ///     Wrapped client radio channel utilization data returned from the UniFi Network Application.
    /// </summary>
    public sealed class ChannelDto
    {
        /// <summary>
        ///     Access Point MAC address.
        /// </summary>
        [JsonConverter(typeof(PhysicalAddressConverter))]
        [JsonProperty("apMac")]
        public PhysicalAddress ApMac { get; set; }

        /// <summary>
        ///     Radio channel number.
        /// </summary>
        [JsonProperty("channel")]
        public int Channel { get; set; }

        /// <summary>
        ///     Amount of airspace being used.
        /// </summary>
        [JsonProperty("utilization")]
        public int Utilization { get; set; }
    }
}

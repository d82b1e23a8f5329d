/*
 * Maps one client entry of the controller's client query to typed fields; its MAC and IP fields go
 * through the project's converters.
 */
using System.Net;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Ralnovex.Agent.Driver.WiFi.Converters;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9.Dto
{
    /// <summary>
    /// A wireless client of the query/client list.
    /// </summary>
    public sealed class ClientDto
    {
        [JsonProperty("apMac"), JsonConverter(typeof(PhysicalAddressConverter))]
        public PhysicalAddress ApMac { get; set; }

        /// <summary>
        /// Channel and Snr are nullable, so an absent value stays null. RxBytes and TxBytes are not
        /// nullable and read as 0 when absent.
        /// </summary>
        [JsonProperty("channel")]
        public int? Channel { get; set; }

        [JsonProperty("bssid"), JsonConverter(typeof(PhysicalAddressConverter))]
        public PhysicalAddress Bssid { get; set; }

        [JsonProperty("ipAddress"), JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IpAddress { get; set; }

        [JsonProperty("clientMac"), JsonConverter(typeof(PhysicalAddressConverter))]
        public PhysicalAddress ClientMac { get; set; }

        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        [JsonProperty("snr")]
        public int? Snr { get; set; }

        [JsonProperty("rxBytes")]
        public long RxBytes { get; set; }

        [JsonProperty("txBytes")]
        public long TxBytes { get; set; }
    }
}

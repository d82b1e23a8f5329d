using System.Net;
using System.Net.NetworkInformation;
using Ralnovex.Agent.Driver.WiFi.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto
{
    /// <summary>
    ///     Wrapped client data returned from the UniFi Network Application.
    /// </summary>
    public sealed class ClientDto
    {
        /// <summary>
        ///     MAC address of the AP the station is currently connected to.
        /// </summary>
        [JsonConverter(typeof(PhysicalAddressConverter))]
        [JsonProperty("ap_mac")]
        public PhysicalAddress ApMac { get; set; }

        /// <summary>
        ///     Basic service set id as defined by the IEEE-802.11 standard.
        /// </summary>
        [JsonConverter(typeof(PhysicalAddressConverter))]
        [JsonProperty("bssid")]
        public PhysicalAddress Bssid { get; set; }

        /// <summary>
        ///     Radio channel.
        /// </summary>
        [JsonProperty("channel")]
        public int? Channel { get; set; }

        /// <summary>
        ///     Wireless network station.
        /// </summary>
        [JsonProperty("essid")]
        public string Essid { get; set; }

        /// <summary>
        ///     Device host name, if found.
        /// </summary>
        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        /// <summary>
        ///     IP address.
        /// </summary>
        [JsonConverter(typeof(IPAddressConverter))]
        [JsonProperty("ip")]
        public IPAddress IpAddress { get; set; }

        /// <summary>
        ///     MAC address.
        /// </summary>
        [JsonConverter(typeof(PhysicalAddressConverter))]
        [JsonProperty("mac")]
        public PhysicalAddress Mac { get; set; }

        /// <summary>
        ///     Radio noise level.
        /// </summary>
        [JsonProperty("noise")]
        public int Noise { get; set; }

        /// <summary>
        ///     Bytes received by device.
        /// </summary>
        [JsonProperty("rx_bytes")]
        public long RxBytes { get; set; }

        /// <summary>
        ///     Connection signal strength.
        /// </summary>
        [JsonProperty("signal")]
        public int Signal { get; set; }

        /// <summary>
        ///     Bytes transmitted by device.
        /// </summary>
        [JsonProperty("tx_bytes")]
        public long TxBytes { get; set; }

        /// <summary>
        ///     The time connection has been maintained.
        /// </summary>
        [JsonProperty("uptime")]
        public long Uptime { get; set; }
    }
}

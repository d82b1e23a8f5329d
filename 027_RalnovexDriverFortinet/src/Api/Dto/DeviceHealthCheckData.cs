/*
 * Holds one health-check reading for one SD-WAN member: latency, jitter, packet loss, traffic
 * counters and a status string. In DeviceWanHealthCheckResponse these readings sit inside two
 * nested string-keyed dictionaries.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto {
    [DebuggerDisplay(
        "Status: {" + nameof(Status) + "} Jitter: {" + nameof(Jitter) + "} Latency: {" + nameof(Latency) +
        "} PacketLoss: {" + nameof(PacketLoss) + "}")]
    public sealed class DeviceHealthCheckData {
        /// <summary>
        /// Status literal to compare with Status when telling an error reading apart from a normal
        /// one.
        /// </summary>
        public const string ErrorStatus = "error";

        [JsonProperty("jitter")]
        public float Jitter { get; set; }

        [JsonProperty("latency")]
        public float Latency { get; set; }

        [JsonProperty("packet_loss")]
        public int PacketLoss { get; set; }

        [JsonProperty("packet_received")]
        public int PacketReceived { get; set; }

        [JsonProperty("packet_sent")]
        public int PacketSent { get; set; }

        [JsonProperty("rx_bandwidth")]
        public int RxBandwidth { get; set; }

        [JsonProperty("session")]
        public int Session { get; set; }

        [JsonProperty("sla_targets_met")]
        public int[] SlaTargetsMet { get; set; }

        [JsonProperty("state_changed")]
        public int StateChanged { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("tx_bandwidth")]
        public int TxBandwidth { get; set; }
    }
}

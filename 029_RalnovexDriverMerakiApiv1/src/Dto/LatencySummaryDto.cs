using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    /// <summary>
    /// Latency statistics between two uplinks.
    /// </summary>
    public sealed class LatencySummaryDto
    {
        /// <summary>
        /// The uplink of the sender.
        /// </summary>
        [JsonProperty("senderUplink")]
        public string SenderUplink { get; set; }

        /// <summary>
        /// The uplink of the receiver.
        /// </summary>
        [JsonProperty("receiverUplink")]
        public string ReceiverUplink { get; set; }

        /// <summary>
        /// The average latency at this uplink in milliseconds.
        /// </summary>
        [JsonProperty("avgLatencyMs")]
        public long AvgLatencyMs { get; set; }

        /// <summary>
        /// The minimum latency at the uplink in milliseconds
        /// </summary>
        [JsonProperty("minLatencyMs")]
        public long MinLatencyMs { get; set; }

        /// <summary>
        /// The maximum latency at the uplink in milliseconds.
        /// </summary>
        [JsonProperty("maxLatencyMs")]
        public long MaxLatencyMs { get; set; }
    }
}

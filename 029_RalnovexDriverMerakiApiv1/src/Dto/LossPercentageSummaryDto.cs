using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    /// <summary>
    /// Packet loss statistics between two uplinks.
    /// </summary>
    public sealed class LossPercentageSummaryDto
    {
        /// <summary>
        /// The uplink for the sender.
        /// </summary>
        [JsonProperty("senderUplink")]
        public string SenderUplink { get; set; }

        /// <summary>
        /// The uplink for the reviever.
        /// </summary>
        [JsonProperty("receiverUplink")]
        public string ReceiverUplink { get; set; }

        /// <summary>
        /// The average loss percentage.
        /// </summary>
        [JsonProperty("avgLossPercentage")]
        public double AvgLossPercentage { get; set; }

        /// <summary>
        /// The minimum loss percentage.
        /// </summary>
        [JsonProperty("minLossPercentage")]
        public double MinLossPercentage { get; set; }

        /// <summary>
        /// The maximum loss percentage.
        /// </summary>
        [JsonProperty("maxLossPercentage")]
        public double MaxLossPercentage { get; set; }
    }
}

using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    /// <summary>
    /// Voice quality (MOS) statistics between two uplinks.
    /// </summary>
    public sealed class MosSummaryDto
    {
        /// <summary>
        /// The uplink for the sender.
        /// </summary>
        [JsonProperty("senderUplink")]
        public string SenderUplink { get; set; }

        /// <summary>
        /// The uplink for the receiver.
        /// </summary>
        [JsonProperty("receiverUplink")]
        public string ReceiverUplink { get; set; }

        /// <summary>
        /// The average MOS value.
        /// </summary>
        [JsonProperty("avgMos")]
        public double AvgMOS { get; set; }

        /// <summary>
        /// The minimum MOS value.
        /// </summary>
        [JsonProperty("minMos")]
        public double MinMOS { get; set; }

        /// <summary>
        /// The maximum MOS value.
        /// </summary>
        [JsonProperty("maxMos")]
        public double MaxMOS { get; set; }
    }
}

using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    /// <summary>
    /// Jitter statistics between two uplinks.
    /// </summary>
    public class JitterSummaryDto
    {
        /// <summary>
        /// The uplink of the sender
        /// </summary>
        [JsonProperty("senderUplink")]
        public string SenderUplink { get; set; }
        
        /// <summary>
        /// The uplink of the reciever
        /// </summary>
        [JsonProperty("receiverUplink")]
        public string ReceiverUplink { get; set; }

        /// <summary>
        /// The average jitter average, in milliseconds
        /// </summary>
        [JsonProperty("avgJitter")]
        public double AvgJitter { get; set; }

        /// <summary>
        /// They minimum jitter average, in milliseconds.
        /// </summary>
        [JsonProperty("minJitter")]
        public double MinJitter { get; set; }

        /// <summary>
        /// The maximum jitter average, in milliseconds.
        /// </summary>
        [JsonProperty("maxJitter")]
        public double MaxJitter { get; set; }
    }
}

/*
 * Gathers tunnel statistics for one peer network: a usage summary plus lists of latency, loss,
 * jitter and MOS summaries. Each list entry names a sender uplink and a receiver uplink.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class MerakiTunnelPeerStatsDto
    {
        [JsonProperty("networkId")]
        public string NetworkId { get; set; }

        [JsonProperty("networkName")]
        public string NetworkName { get; set; }

        [JsonProperty("usageSummary")]
        public TunnelUsageSummary UsageSummary { get; set; }

        /// <summary>
        /// Singular property names map to plural JSON keys, and each list stays null when its key
        /// is absent.
        /// </summary>
        [JsonProperty("latencySummaries")]
        public List<LatencySummaryDto> LatencySummary { get; set; }

        [JsonProperty("lossPercentageSummaries")]
        public List<LossPercentageSummaryDto> LossPercentageSummary { get; set; }

        [JsonProperty("jitterSummaries")]
        public List<JitterSummaryDto> JitterSummary { get; set; }

        [JsonProperty("mosSummaries")]
        public List<MosSummaryDto> MosSummary { get; set; }
    }
}

/*
 * Holds one timestamped sample of packet loss and latency.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("Timestamp: {Timestamp} LatencyMilliseconds: {LatencyMilliseconds} LossPercent: {LossPercent}")]
    public sealed class LossAndLatency
    {
        [JsonProperty("ts")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Both measurements are nullable floats, so a sample with no reading keeps null instead of
        /// 0.
        /// </summary>
        [JsonProperty("lossPercent")]
        public float? LossPercent { get; set; }

        [JsonProperty("latencyMs")]
        public float? LatencyMilliseconds { get; set; }
    }
}

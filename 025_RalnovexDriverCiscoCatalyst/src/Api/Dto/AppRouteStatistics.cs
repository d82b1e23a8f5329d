/*
 * Holds one app-route statistics row as Newtonsoft.Json reads it, binding the controller's
 * hyphenated field names to properties. Mean loss, latency and jitter are held as integers.
 */
using System;
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    public class AppRouteStatistics
    {
        [JsonProperty("vdevice-host-name")]
        public string VdeviceHostName { get; set; }

        [JsonProperty("local-color")]
        public string LocalColor { get; set; }
        
        [JsonProperty("remote-color")]
        public string RemoteColor { get; set; }
        
        [JsonProperty("remote-system-ip")]
        public string RemoteIp { get; set; }

        [JsonProperty("mean-loss")]
        public int MeanLoss { get; set; }

        [JsonProperty("mean-latency")]
        public int MeanLatency { get; set; }

        [JsonProperty("mean-jitter")]
        public int MeanJitter { get; set; }

        [JsonProperty("index")]
        public int Index { get; set; }
    }
}

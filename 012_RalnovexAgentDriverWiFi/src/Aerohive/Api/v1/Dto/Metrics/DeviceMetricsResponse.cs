using System.Collections.Generic;
using Newtonsoft.Json;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Converters;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Metrics
{
    /// <summary>
    /// A device's metrics; here its channel utilization per radio interface.
    /// </summary>
    public sealed class DeviceMetricsResponse
    {
        [JsonProperty("channelUtilization")]
        public ChannelUtilizationMetrics ChannelUtilization { get; set; }
    }

    public sealed class ChannelUtilizationMetrics
    {
        [JsonProperty("interfaces")]
        public Dictionary<string, RadioUtilization> Interfaces { get; set; }
    }

    /// <summary>
    /// One radio's band and total utilization (percent).
    /// </summary>
    public sealed class RadioUtilization
    {
        [JsonProperty("radio"), JsonConverter(typeof(RadioConverter))]
        public RadioBand Radio { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }
    }
}

/*
 * Data for one BGP monitor as the API returns it. The monitor type is read leniently, with
 * unrecognized strings mapped to Unknown.
 */
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Bgp
{
    public sealed class BgpMonitor
    {
        public int MonitorId { get; set; }

        public string IPAddress { get; set; }

        public string Network { get; set; }

        /// <summary>
        /// Json.NET passes BgpMonitorType.Unknown to the converter's constructor as the fallback
        /// value.
        /// </summary>
        [JsonConverter(typeof(TolerantEnumConverter), BgpMonitorType.Unknown)]
        public BgpMonitorType MonitorType { get; set; }

        public string MonitorName { get; set; }
    }
}

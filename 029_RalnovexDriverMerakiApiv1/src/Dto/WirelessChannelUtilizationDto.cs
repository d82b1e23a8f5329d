/*
 * Maps channel utilization per wireless device read from JSON. Each device, identified by serial,
 * mac and network, lists its bands. Each band carries wifi, non-wifi and total utilization, and
 * each of these is wrapped in an object that holds a single percentage value.
 */
using System.Collections.Generic;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [System.Diagnostics.DebuggerDisplay("{Serial} - {Network.Id}")]
    public class WirelessChannelUtilization
    {
        [Newtonsoft.Json.JsonProperty("serial")]
        public string Serial { get; set; }

        [Newtonsoft.Json.JsonProperty("mac")]
        public string Mac { get; set; }

        [Newtonsoft.Json.JsonProperty("network")]
        public Network Network { get; set; }

        [Newtonsoft.Json.JsonProperty("byBand")]
        public List<WirelessBand> ByBand { get; set; }
    }

    public class WirelessBand
    {
        [Newtonsoft.Json.JsonProperty("band")]
        public string Band { get; set; }

        [Newtonsoft.Json.JsonProperty("wifi")]
        public WirelessBandPercentage Wifi { get; set; }

        /// <summary>
        /// The JsonProperty attribute fixes the key as nonWifi, so the property can be renamed
        /// without changing what is read.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("nonWifi")]
        public WirelessBandPercentage NoneWifi { get; set; }

        [Newtonsoft.Json.JsonProperty("total")]
        public WirelessBandPercentage Total { get; set; }
    }

    public class WirelessBandPercentage
    {
        [Newtonsoft.Json.JsonProperty("percentage")]
        public double Percentage { get; set; }
    }
}

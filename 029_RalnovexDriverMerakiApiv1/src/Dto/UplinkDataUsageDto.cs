/*
 * Maps uplink traffic read from JSON. UplinkUsageDto holds the sent and received amounts of one
 * interface on a device serial. UplinkUsageByNetworkDto groups these per network in a list under
 * byUplink. UplinkUsageHistoryDto groups them per time window as an array under byInterface.
 */
using System;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [System.Diagnostics.DebuggerDisplay("{Name} - Sent: {Sent} Received: {Received}")]
    public class UplinkUsageDto
    {
        [Newtonsoft.Json.JsonProperty("serial")]
        public string SerialNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("interface")]
        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a missing or null JSON value stays null and can be told apart from a zero
        /// count.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("sent")]
        public long? Sent { get; set; }

        [Newtonsoft.Json.JsonProperty("received")]
        public long? Received { get; set; }
    }

    /// <summary>
    /// ByUplink stays null when the JSON omits byUplink.
    /// </summary>
    public class UplinkUsageByNetworkDto
    {
        [Newtonsoft.Json.JsonProperty("networkId")]
        public string NetworkId { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("byUplink")]
        public System.Collections.Generic.List<UplinkUsageDto> ByUplink { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("{StartTime} - {EndTime}")]
    public class UplinkUsageHistoryDto
    {
        [Newtonsoft.Json.JsonProperty("endTime")]
        public DateTime EndTime { get; set; }

        [Newtonsoft.Json.JsonProperty("startTime")]
        public DateTime StartTime { get; set; }

        [Newtonsoft.Json.JsonProperty("byInterface")]
        public UplinkUsageDto[] Statistics { get; set; }
    }
}

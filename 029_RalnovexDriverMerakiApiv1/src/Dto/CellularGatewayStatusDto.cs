/*
 * Carries the status of one cellular gateway: its identity fields, its high-availability settings
 * and a list of per-interface uplinks, each read from the matching JSON key.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("Model: {Model}, Serial: {Serial}")]
    public sealed class CellularGatewayStatusDto
    {
        [JsonProperty("highAvailability")]
        public HighAvailabilityDto HighAvailability { get; set; }

        /// <summary>
        /// Kept as the raw string from the payload and never parsed into a DateTime.
        /// </summary>
        [JsonProperty("lastReportedAt")]
        public string LastReportedAt { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("networkId")]
        public string NetworkId { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("uplinks")]
        public List<CellularUplinkDto> Uplinks { get; set; }
    }
}

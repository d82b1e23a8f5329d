/*
 * Maps wireless time-window statistics read from JSON: usage history with total, sent and received
 * kbps, and client count history. Both bind the JSON keys startTs and endTs to StartTime and
 * EndTime.
 */
using System;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [System.Diagnostics.DebuggerDisplay("{StartTime} - {EndTime}")]
    public class WirelessUsageHistoryDto
    {
        [Newtonsoft.Json.JsonProperty("endTs")]
        public DateTime EndTime { get; set; }

        [Newtonsoft.Json.JsonProperty("startTs")]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Nullable ulong, so a missing or null value stays null rather than zero, and a negative
        /// JSON number cannot be stored and fails the read.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("totalKbps")]
        public ulong? TotalKbps { get; set; }

        [Newtonsoft.Json.JsonProperty("sentKbps")]
        public ulong? SentKbps { get; set; }

        [Newtonsoft.Json.JsonProperty("receivedKbps")]
        public ulong? ReceivedKbps { get; set; }
    }

    public class WirelessClientCountHistoryDto
    {
        [Newtonsoft.Json.JsonProperty("endTs")]
        public DateTime EndTime { get; set; }

        [Newtonsoft.Json.JsonProperty("startTs")]
        public DateTime StartTime { get; set; }

        [Newtonsoft.Json.JsonProperty("clientCount")]
        public ulong? ClientCount { get; set; }
    }
}

/*
 * Maps per-port packet counters read from JSON. SwitchPortsPacketsDto pairs a port id with an
 * array of PortPacketStatusDto entries. Each entry carries a description, sent, received and total
 * counts as long values, plus a nested RatePerSecond object with the same three counts taken per
 * second. The JSON keys recv and sent are bound to the Received and Sent properties.
 */
namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [System.Diagnostics.DebuggerDisplay("Description: {Description}, Sent: {Sent}, Received: {Received}, Total: {Total}, Rate/s: {RatePerSec}")]
    public sealed class PortPacketStatusDto
    {
        [Newtonsoft.Json.JsonProperty("desc")]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonProperty("ratePerSec")]
        public RatePerSecond RatePerSec { get; set; }

        [Newtonsoft.Json.JsonProperty("recv")]
        public long Received { get; set; }

        [Newtonsoft.Json.JsonProperty("sent")]
        public long Sent { get; set; }

        [Newtonsoft.Json.JsonProperty("total")]
        public long Total { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("Received: {Received}, Sent: {Sent}, Total: {Total}")]
    public sealed class RatePerSecond
    {
        [Newtonsoft.Json.JsonProperty("recv")]
        public long Received { get; set; }

        [Newtonsoft.Json.JsonProperty("sent")]
        public long Sent { get; set; }

        [Newtonsoft.Json.JsonProperty("total")]
        public long Total { get; set; }
    }

    public sealed class SwitchPortsPacketsDto
    {
        [Newtonsoft.Json.JsonProperty("packets")]
        public PortPacketStatusDto[] Packets { get; set; }

        [Newtonsoft.Json.JsonProperty("portId")]
        public string PortId { get; set; }
    }
}

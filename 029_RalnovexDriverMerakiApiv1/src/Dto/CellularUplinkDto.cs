/*
 * Describes one cellular uplink of a gateway: its addressing, SIM and carrier details, status, and
 * a nested signal reading. Every address here, including IP and PublicIp, is a plain string,
 * because no IPAddressConverter is attached, unlike in DeviceUplinkDto.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("Interface: {Interface}, Status: {Status}")]
    public sealed class CellularUplinkDto
    {
        [JsonProperty("apn")]
        public string Apn { get; set; }

        [JsonProperty("connectionType")]
        public string ConnectionType { get; set; }

        [JsonProperty("dns1")]
        public string Dns1 { get; set; }

        [JsonProperty("dns2")]
        public string Dns2 { get; set; }

        [JsonProperty("gateway")]
        public string Gateway { get; set; }

        [JsonProperty("iccid")]
        public string Iccid { get; set; }

        [JsonProperty("interface")]
        public string Interface { get; set; }

        [JsonProperty("ip")]
        public string IP { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("publicIp")]
        public string PublicIp { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("provider")]
        public string Provider { get; set; }

        /// <summary>
        /// This is a nested object and stays null when the payload omits signalStat, so code
        /// reading Rsrp or Rsrq has to check it first.
        /// </summary>
        [JsonProperty("signalStat")]
        public CellularSignalStatDto SignalStat { get; set; }

        [JsonProperty("signalType")]
        public string SignalType { get; set; }
    }
}

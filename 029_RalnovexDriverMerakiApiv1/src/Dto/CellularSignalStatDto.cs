/*
 * Holds a cellular uplink's signal readings; both values stay strings exactly as sent, with no
 * numeric parsing.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("RSRP: {Rsrp}, RSRQ: {Rsrq}")]
    public sealed class CellularSignalStatDto
    {
        [JsonProperty("rsrp")]
        public string Rsrp { get; set; }

        [JsonProperty("rsrq")]
        public string Rsrq { get; set; }
    }
}

/*
 * Names a switch port by its id, display name and type, all kept as strings from the JSON.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class MerakiSwitchPort
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("portId")]
        public string PortId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}

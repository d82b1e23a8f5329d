/*
 * Records whether high availability is enabled on a gateway and the role string it holds.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class HighAvailabilityDto
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }
    }
}

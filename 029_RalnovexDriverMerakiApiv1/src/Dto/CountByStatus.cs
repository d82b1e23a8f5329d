/*
 * Wraps a single online-device count read from the online JSON key.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class CountByStatus
    {
        [JsonProperty("online")]
        public int Online { get; set; }
    }
}

/*
 * A network reference: Id from IdentifiableObject plus the network's name.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class Network : IdentifiableObject
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

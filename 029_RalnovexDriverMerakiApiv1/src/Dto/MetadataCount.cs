/*
 * Pairs how many items remain after this page with the total item count.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class MetadataCount
    {
        [JsonProperty("remaining")]
        public int Remaining { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }
    }
}

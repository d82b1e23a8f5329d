/*
 * Holds the item counts read from the items key of the meta counts.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class MetadataCounts
    {
        [JsonProperty("items")]
        public MetadataCount Items { get; set; }
    }
}

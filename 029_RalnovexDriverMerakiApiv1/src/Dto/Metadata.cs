/*
 * Wraps the counts block of a paged response's meta object.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class Metadata
    {
        [JsonProperty("counts")]
        public MetadataCounts Counts { get; set; }
    }
}

/*
 * Maps a site record from JSON: "_id" to Id, "anonymous_id" to AnonymousId, "desc" to Description,
 * and name directly.
 */
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto
{
    public sealed class SiteDto
    {
        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonProperty("anonymous_id")]
        public string AnonymousId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("desc")]
        public string Description { get; set; }
    }
}

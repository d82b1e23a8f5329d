/*
 * Maps one permission's category, description and name from JSON.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Extreme.Api
{
    public sealed class Permission
    {
        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

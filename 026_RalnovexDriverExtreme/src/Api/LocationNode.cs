/*
 * Maps one node of the location tree from snake_case JSON. Children holds further LocationNode
 * objects, so a whole tree deserializes recursively, while ParentId refers back to the parent by
 * id. Creation and update times are kept as raw strings.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Extreme.Api
{
    [DebuggerDisplay("ID: {" + nameof(Id) + ",nq}, Name: {" + nameof(Name) + ",nq}")]
    public sealed class LocationNode
    {
        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("children")]
        public List<LocationNode> Children { get; set; }

        [JsonProperty("create_time")]
        public string CreateTime { get; set; }

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("org_id")]
        public long OrgId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("parent_id")]
        public long ParentId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("unique_name")]
        public string UniqueName { get; set; }

        [JsonProperty("update_time")]
        public string UpdateTime { get; set; }
    }
}

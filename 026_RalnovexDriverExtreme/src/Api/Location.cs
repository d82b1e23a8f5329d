/*
 * Holds one location's id and name, read from the JSON fields id and name.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Extreme.Api
{
    [DebuggerDisplay("ID: {" + nameof(Id) + ",nq}, Name: {" + nameof(Name) + ",nq}")]
    public sealed class Location
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

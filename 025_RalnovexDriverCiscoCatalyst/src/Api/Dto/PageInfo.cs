/*
 * Paging block of a response: the id range returned, the entry count, and whether more entries
 * remain to fetch.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    public sealed class PageInfo
    {
        [JsonProperty("startId")]     public string StartId { get; set; }
        [JsonProperty("endId")]       public string EndId { get; set; }
        [JsonProperty("moreEntries")] public bool MoreEntries { get; set; }
        [JsonProperty("count")]       public int Count { get; set; }
    }
}

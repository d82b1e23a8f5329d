/*
 * Generic response envelope. The header stays an untyped JObject, data binds to an array of T, and
 * paging info sits alongside.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto
{
    public sealed class Response<T>
    {
        [JsonProperty("header")]   public JObject Header { get; set; }
        [JsonProperty("data")]     public T[] Data { get; set; }
        [JsonProperty("pageInfo")] public PageInfo PageInfo { get; set; }
    }
}

/*
 * Wraps a response's JSON "data" array as a list of T.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto
{
    public sealed class ResponseDto<T>
    {
        [JsonProperty("data")]
        public List<T> Data { get; set; }
    }
}

/*
 * One entry of a device overview: a model name and how many devices of that model exist.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class DeviceCount
    {
        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }
    }
}

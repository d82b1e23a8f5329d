/*
 * Carries a network id, filled from JSON "id" by Newtonsoft.Json despite the private setter.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class DeviceAvailabilityNetwork
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        public DeviceAvailabilityNetwork()
        {
        }
    }
}

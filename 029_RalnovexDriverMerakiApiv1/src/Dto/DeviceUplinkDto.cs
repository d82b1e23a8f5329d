/*
 * Describes one device uplink. The ip and publicIp keys go through IPAddressConverter into
 * IPAddress objects, while interface and status stay strings.
 */
using System.Net;
using Ralnovex.Driver.Meraki.Api.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class DeviceUplinkDto
    {
        [JsonProperty("interface")]
        public string Interface { get; set; }

        [JsonProperty("ip")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IP { get; set; }

        [JsonProperty("publicIp")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress PublicIP { get; set; }

        /// <summary>
        /// Status is free text, and no enum limits its values.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}

/*
 * Lists the uplinks of one device, identified by its serial, as DeviceUplinkDto entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class OrganizationDeviceUplinkDto
    {
        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("uplinks")]
        public List<DeviceUplinkDto> Uplinks { get; set; }
    }
}

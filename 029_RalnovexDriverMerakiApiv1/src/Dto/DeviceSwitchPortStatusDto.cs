/*
 * Holds one switch's port statuses as read from JSON and also offers them keyed by port id.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class DeviceSwitchPortStatusDto
    {
        [JsonIgnore]
        public IReadOnlyDictionary<string, SwitchPortStatusDto> Ports
        {
            get
            {
                // This builds a new dictionary on every read. ToDictionary throws if PortList is
                // null or if two ports share a PortId.
                return PortList.ToDictionary(port => port.PortId);
            }
        }

        [JsonProperty("ports")]
        public IList<SwitchPortStatusDto> PortList { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }
    }
}

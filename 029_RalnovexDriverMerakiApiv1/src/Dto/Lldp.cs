/*
 * Holds one LLDP neighbour record read from JSON, with chassis, port, system and VLAN details.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class Lldp
    {
        [JsonProperty("chassisId")]
        public string ChassisId { get; set; }

        [JsonProperty("managementAddress")]
        public string ManagementAddress { get; set; }

        /// <summary>
        /// ManagementVlan and PortVlan are plain ints, so an absent key leaves 0 and a JSON null
        /// fails deserialization.
        /// </summary>
        [JsonProperty("managementVlan")]
        public int ManagementVlan { get; set; }

        [JsonProperty("portDescription")]
        public string PortDescription { get; set; }

        [JsonProperty("portId")]
        public string PortId { get; set; }

        [JsonProperty("portVlan")]
        public int PortVlan { get; set; }

        [JsonProperty("systemCapabilities")]
        public string SystemCapabilities { get; set; }

        [JsonProperty("systemDescription")]
        public string SystemDescription { get; set; }

        [JsonProperty("systemName")]
        public string SystemName { get; set; }
    }
}

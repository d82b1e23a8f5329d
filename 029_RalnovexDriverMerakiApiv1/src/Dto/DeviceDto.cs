/*
 * Describes one device by its address, MAC, model, network, product type, firmware, url and LAN
 * IP. Several Is* properties classify the device with a case-insensitive substring search in
 * ProductType.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using Ralnovex.Driver.Meraki.Api.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("{Serial} {Name}")]
    public sealed class DeviceDto
    {
        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        /// Each Is* check lowercases ProductType and searches it for a fixed word, so a null
        /// ProductType throws a NullReferenceException. For example, productType "cellularGateway"
        /// gives IsCellularGateway true and IsCamera false.
        /// </summary>
        public bool IsCamera => ProductType.ToLower().Contains("camera".ToLower());

        public bool IsCellularGateway => ProductType.ToLower().Contains("cellularGateway".ToLower());

        [JsonIgnore]
        public bool IsSdWanDevice => ProductType.ToLower().Contains("appliance");

        /// <summary>
        /// Unlike IsSdWanDevice and IsWirelessAccessPointDevice, this property and IsCamera,
        /// IsCellularGateway and IsSwitch have no JsonIgnore, so serializing a DeviceDto writes
        /// them out as keys.
        /// </summary>
        public bool IsSensor => ProductType.ToLower().Contains("sensor".ToLower());

        public bool IsSwitch => ProductType.ToLower().Contains("switch");

        [JsonIgnore]
        public bool IsWirelessAccessPointDevice => ProductType.ToLower().Contains("wireless");

        /// <summary>
        /// The mac string is read through PhysicalAddressConverter into a PhysicalAddress rather
        /// than kept as text.
        /// </summary>
        [JsonProperty("mac")]
        [JsonConverter(typeof(PhysicalAddressConverter))]
        public PhysicalAddress MacAddress { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("networkId")]
        public string NetworkId { get; set; }

        [JsonProperty("productType")]
        public string ProductType { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }
        
        [JsonProperty("firmware")]
        public string Firmware { get; set; } 
        
        [JsonProperty("url")]
        public string Url { get; set; } 
        
        [JsonProperty("lanIp")]
        public string LanIp { get; set; }    
    }
}

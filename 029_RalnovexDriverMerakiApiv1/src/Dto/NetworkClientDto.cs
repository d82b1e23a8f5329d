/*
 * Describes one client on a network: its id from IdentifiableObject, description, addresses, the
 * serial of the device it was last seen on, and its usage.
 */
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using Ralnovex.Driver.Meraki.Api.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("{Id} {MacAddress} Received: {Usage.Received} Sent: {Usage.Sent}")]
    public sealed class NetworkClientDto : IdentifiableObject
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// The ip and mac keys are read through IPAddressConverter and PhysicalAddressConverter
        /// into typed values instead of strings.
        /// </summary>
        [JsonProperty("ip")]
        [JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IP { get; set; }

        [JsonProperty("mac")]
        [JsonConverter(typeof(PhysicalAddressConverter))]
        public PhysicalAddress MacAddress { get; set; }

        [JsonProperty("recentDeviceSerial")]
        public string RecentDeviceSerial { get; set; }

        [JsonProperty("usage")]
        public ClientUsageDto Usage { get; set; }
    }
}

/*
 * Describes one device's availability: its identity, owning network, product type, tags and a
 * status enum.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Ralnovex.Driver.Meraki.Api.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("Name: {Name}, Serial: {Serial}, Status: {Status}")]
    public sealed class DeviceAvailabilityDto
    {
        [JsonProperty("mac")]
        public string Mac { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Only the network's id is read, because IdentifiableObject holds nothing but Id; any
        /// other network keys are dropped.
        /// </summary>
        [JsonProperty("network")]
        public IdentifiableObject Network { get; set; }

        [JsonProperty("productType")]
        public string ProductType { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        /// <summary>
        /// DefaultValueEnumConverter is constructed with DeviceStatus.Unknown as its argument, and
        /// that value is the fallback named for this status.
        /// </summary>
        [JsonProperty("status")]
        [JsonConverter(typeof(DefaultValueEnumConverter), DeviceStatus.Unknown)]
        public DeviceStatus Status { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; }
    }
}

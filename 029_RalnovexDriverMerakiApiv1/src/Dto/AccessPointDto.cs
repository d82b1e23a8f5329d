using Newtonsoft.Json;
using System.Diagnostics;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    /// <summary>
    /// Represents the wireless clients overview of an access point.
    /// </summary>
    [DebuggerDisplay("Serial: {Serial}")]
    public sealed class AccessPointDto
    {
        /// <summary>
        /// Summary of clients broken down by status.
        /// </summary>
        [JsonProperty("counts")]
        public AccessPointClientCounts Counts { get; set; }

        /// <summary>
        /// Network details of device.
        /// </summary>
        [JsonProperty("network")]
        public IdentifiableObject Network { get; set; }

        /// <summary>
        /// The device serial number.
        /// </summary>
        [JsonProperty("serial")]
        public string Serial { get; set; }
    }
}

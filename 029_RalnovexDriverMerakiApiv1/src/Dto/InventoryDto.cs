/*
 * Holds one inventory entry: a serial, a network, a public IP kept as a string, and an optional
 * license expiry.
 */
using System;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class InventoryDto
    {
        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("networkId")]
        public string NetworkId { get; set; }

        [JsonProperty("publicIp")]
        public string PublicIp { get; set; }

        /// <summary>
        /// This is nullable, so entries with no expiry date deserialize to null.
        /// </summary>
        [JsonProperty("licenseExpirationDate")]
        public DateTime? LicenseExpirationDate { get; set; }
    }
}

/*
 * Holds a network's SNMP settings: an access mode, a community string, and a list of users with
 * their passphrases.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Ralnovex.Driver.Meraki.Api.Converters;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class NetworkSnmpSettingsDto
    {
        /// <summary>
        /// DefaultValueEnumConverter is constructed with NetworkSnmpAccess.None as its argument,
        /// the same pattern used for device status.
        /// </summary>
        [JsonProperty("access")]
        [JsonConverter(typeof(DefaultValueEnumConverter), NetworkSnmpAccess.None)]
        public NetworkSnmpAccess Access { get; set; }

        /// <summary>
        /// The v1/v2c community string.
        /// </summary>
        [JsonProperty("communityString")]
        public string CommunityString { get; set; }

        [JsonProperty("users")]
        public List<NetworkSnmpUser> Users { get; set; }
    }

    public sealed class NetworkSnmpUser
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("passphrase")]
        public string Passphrase { get; set; }
    }
}

/*
 * Declares the Json.NET shapes of a client list entry and of one client's details, plus the
 * ManagementStatus enum; IP and MAC addresses go through the project's converters.
 */
using System.Net;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Ralnovex.Agent.Driver.WiFi.Converters;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Clients
{
    /// <summary>
    /// A client of the monitor's client list.
    /// </summary>
    public sealed class ListClientsResponse
    {
        [JsonProperty("clientId")]
        public long ClientId { get; set; }

        [JsonProperty("deviceId")]
        public long DeviceId { get; set; }

        [JsonProperty("connected")]
        public bool Connected { get; set; }

        [JsonProperty("connectionType")]
        public ConnectionType ConnectionType { get; set; }

        [JsonProperty("ssid")]
        public string Ssid { get; set; }

        [JsonProperty("ip"), JsonConverter(typeof(IPAddressConverter))]
        public IPAddress IP { get; set; }

        [JsonProperty("clientMac"), JsonConverter(typeof(PhysicalAddressConverter))]
        public PhysicalAddress ClientMac { get; set; }

        [JsonProperty("hostName")]
        public string HostName { get; set; }

        /// <summary>
        /// Snr is nullable, so a missing or null snr stays null instead of reading as 0.
        /// </summary>
        [JsonProperty("snr")]
        public float? Snr { get; set; }

        /// <summary>
        /// Usage is not nullable, so a missing value reads as 0, as RadioChannel below does.
        /// </summary>
        [JsonProperty("usage")]
        public long Usage { get; set; }
    }

    /// <summary>
    /// The details of one client.
    /// </summary>
    public sealed class ClientDetailsResponse
    {
        [JsonProperty("clientId")]
        public long ClientId { get; set; }

        [JsonProperty("hostName")]
        public string HostName { get; set; }

        [JsonProperty("radioChannel")]
        public int RadioChannel { get; set; }

        [JsonProperty("clientMac"), JsonConverter(typeof(PhysicalAddressConverter))]
        public PhysicalAddress ClientMac { get; set; }
    }

    /// <summary>
    /// How far a device is managed; a new one is not yet.
    /// </summary>
    public enum ManagementStatus
    {
        /// <summary>
        /// Unknown is 0, so a status left out of the JSON stays Unknown; New and Managed follow as
        /// 1 and 2.
        /// </summary>
        Unknown = 0,
        New,
        Managed,
    }
}

/*
 * JSON shapes of the Extreme API, each property bound by JsonProperty to its snake_case name on
 * the wire. Device describes one device with whichever views were asked for. DeviceInterfaceStats
 * carries one radio's figures over a time range, and Poller adds these figures up for each access
 * point.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Extreme.Api
{
    /// <summary>
    /// A device of the account, with the views asked for (detail, location).
    /// </summary>
    public sealed class Device
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("device_function")]
        public string DeviceFunction { get; set; }

        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        [JsonProperty("mac_address")]
        public string MacAddress { get; set; }

        [JsonProperty("simulated")]
        public bool Simulated { get; set; }

        [JsonProperty("location_id")]
        public long LocationId { get; set; }

        /// <summary>
        /// A list of location objects, alongside the single LocationId; a member missing from an
        /// answer leaves null or 0.
        /// </summary>
        [JsonProperty("locations")]
        public List<Location> Locations { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("product_type")]
        public string ProductType { get; set; }

        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// IP binds to ip_address; the IPv6 address has its own member.
        /// </summary>
        [JsonProperty("ip_address")]
        public string IP { get; set; }

        [JsonProperty("ipv6_address")]
        public string IPv6Address { get; set; }

        [JsonProperty("software_version")]
        public string SoftwareVersion { get; set; }
    }

    /// <summary>
    /// The roles that may call an endpoint.
    /// </summary>
    public sealed class ApiPermissions
    {
        [JsonProperty("roles")]
        public List<string> Roles { get; set; }
    }

    /// <summary>
    /// Only the token's role is read from its details.
    /// </summary>
    public sealed class ApiTokenDetails
    {
        [JsonProperty("role")]
        public string Role { get; set; }
    }

    /// <summary>
    /// A request body that pairs an HTTP method with a URI.
    /// </summary>
    public sealed class CheckPermissionsRequest
    {
        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("uri")]
        public string Uri { get; set; }
    }

    public sealed class ExternalAccount
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// A WiFi radio interface of an access point over a time range.
    /// </summary>
    public sealed class DeviceInterfaceStats
    {
        [JsonProperty("interface_name")]
        public string InterfaceName { get; set; }

        /// <summary>
        /// "2.4GHz", "5GHz" or "6GHz".
        /// </summary>
        [JsonProperty("radio_band")]
        public string RadioBand { get; set; }

        /// <summary>
        /// Poller passes this value on under the radio's band, and drops it when the band text is
        /// not recognised.
        /// </summary>
        [JsonProperty("channel_utilization")]
        public double ChannelUtilization { get; set; }

        /// <summary>
        /// Poller sums this over all radios to get the access point's client count.
        /// </summary>
        [JsonProperty("client_count")]
        public int ClientCount { get; set; }

        /// <summary>
        /// Summed over radios into the sample's BytesIn, as TxBytes is into BytesOut.
        /// </summary>
        [JsonProperty("rx_bytes")]
        public ulong RxBytes { get; set; }

        [JsonProperty("tx_bytes")]
        public ulong TxBytes { get; set; }
    }
}

using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    /// <summary>
    /// One entry from the available-interfaces monitor call. Which entries come back depends on
    /// AvailableInterfacesFilter. Fields absent from a response keep their defaults: 0, false or
    /// null.
    /// </summary>
    [DebuggerDisplay("Name: {" + nameof(Name) + "} Type: {" + nameof(Type) + "} Speed: {" + nameof(Speed) + "} Mbps")]
    public sealed class AvailableInterface
    {
        /// <summary>
        /// As in the example response, "T_INET_0_0" here is reported as "T_INET_0_0 (7)" in
        /// RealName.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// [SD-WAN] Incoming bandwidth limit in Mbit/s.
        /// </summary>
        [JsonProperty("in_bandwidth_limit")]
        public int InBandwidthLimit { get; set; }

        /// <summary>
        /// List of IPv4 addresses.
        /// </summary>
        [JsonProperty("ipv4_addresses")]
        public List<IPv4Address> Ipv4Addresses { get; set; }

        /// <summary>
        /// True if this SD-WAN member is a physical adapter.
        /// </summary>
        [JsonProperty("is_physical")]
        public bool IsPhysical { get; set; }

        /// <summary>
        /// A typically redundant flag indicating whether the member (physical or virtual) is "up" or "down".
        /// </summary>
        [JsonProperty("link")]
        public string Link { get; set; }

        /// <summary>
        /// [SD-WAN] Outgoing bandwidth limit in Mbit/s.
        /// </summary>
        [JsonProperty("out_bandwidth_limit")]
        public int OutBandwidthLimit { get; set; }

        /// <summary>
        /// This is a slightly different name for the same member as reported by <see cref="Name"/>.
        /// </summary>
        [JsonProperty("real_interface_name")]
        public string RealName { get; set; }

        /// <summary>
        /// The speed of the connection in Mbit/s.
        /// </summary>
        [JsonProperty("speed")]
        public int Speed { get; set; }

        /// <summary>
        /// A typically redundant flag indicating whether the member (physical or virtual) is "up" or "down".
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The type of SD-WAN member. Can be physical, tunnel (IPsec), or software switch.
        /// </summary>
        [JsonProperty("type")] public string Type { get; set; }

        /// <summary>
        /// May be set when <see cref="Type"/> == <see cref="InterfaceType.Aggregate"/>. 
        /// </summary>
        [JsonProperty("members")]
        public List<string> MembersList { get; set; }

        /// <summary>
        /// The tunnel-including filter asks for type==sdwan-zone, so zone entries are expected with
        /// that filter.
        /// </summary>
        [JsonProperty("is_sdwan_zone")]
        public bool IsSdWanZone { get; set; }

        /// <summary>
        /// Corresponds to the type==tunnel term of the tunnel-including filter.
        /// </summary>
        [JsonProperty("is_tunnel")]
        public bool IsTunnel { get; set; }

        /// <summary>
        /// A flag indicating whether the member is used by SD-WAN. "wan" means the addresses are dynamically assigned,
        /// "undefined" means the IP address is static and probably defined elsewhere. This value is useful to help
        /// filter out irrelevant interfaces in case the user was lax about assigning role permissions to WAN interfaces.
        /// </summary>
        [JsonProperty("role")]
        public string Role { get; set; }
    }
}

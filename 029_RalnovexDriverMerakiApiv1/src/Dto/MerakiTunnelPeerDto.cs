/*
 * Identifies a tunnel peer network by id and name and carries its reachability as a
 * TunnelReachability value.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class MerakiTunnelPeerDto
    {
        [JsonProperty("networkId")]
        public string NetworkId { get; set; }

        [JsonProperty("networkName")]
        public string NetworkName { get; set; }

        [JsonProperty("reachability")]
        public TunnelReachability Reachability { get; set; }
    }
}

using Ralnovex.Driver.Meraki.Api.v1.Dto;
using System.Collections.Generic;
using System.Linq;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public static class TunnelStatusExtensions
    {
        public static IReadOnlyDictionary<string, List<TunnelStatusDto>> ByNetworkId(this IEnumerable<TunnelStatusDto> organizationTunnels)
        {
            // Tunnels are grouped by NetworkId; each list keeps the input order. A null NetworkId
            // throws when the dictionary is built.
            return organizationTunnels.GroupBy(tunnel => tunnel.NetworkId).ToDictionary(group => group.Key, group => group.ToList());
        }

        /// <summary>
        /// Is this tunnel from the source device (this)
        /// </summary>
        /// <remarks>
        /// The destination of this tunnel is that last peer
        /// If on the destination, where is the source across the tunnel?
        /// network x -> ... -> ... -> last = peerTo
        /// network y -> ... -> ... -> last = peerFrom
        /// </remarks>
        /// <param name="networkTunnelMapping">
        /// The mapping from networks to device tunnel, the destination of this one
        /// </param>
        public static TunnelStatusDto GetTunnelDestination(this TunnelStatusDto from, MerakiTunnelPeerDto peerTo, IReadOnlyDictionary<string, List<TunnelStatusDto>> networkTunnelMapping)
        {
            // does this mapping address the network of the destination
            bool found = networkTunnelMapping.TryGetValue(peerTo.NetworkId, out var networkTunnels);
            // Without an entry for the peer's network there is no known tunnel to resolve, so null
            // is returned.
            if (found == false)
                return null;

            // destination could also be us
            var destinationTunnel = networkTunnels.Find(tunnel => tunnel.MerakiVpnPeers.Exists(peer => peer.NetworkId == from.NetworkId));

            // This is the first tunnel in the peer's network whose peers list our network. It is
            // null when none do.
            return destinationTunnel;
        }

        public static bool TryGetDestinationPeer(this TunnelStatusDto from, string networkId, out MerakiTunnelPeerDto peer)
        {
            // SingleOrDefault throws if more than one peer shares the network id, so duplicate
            // peers per network are treated as invalid.
            peer = from.MerakiVpnPeers.SingleOrDefault(p => p.NetworkId == networkId);

            return peer != null;
        }

        /// <summary>
        /// This finds, among the peer network's tunnels, the peer entry that points back at our
        /// network: the source as seen from the other end.
        /// </summary>
        public static bool TryGetSourcePeer(this TunnelStatusDto from, MerakiTunnelPeerDto peerTo, IReadOnlyDictionary<string, List<TunnelStatusDto>> networkTunnelMapping, out MerakiTunnelPeerDto peerFrom)
        {
            bool found = networkTunnelMapping.TryGetValue(peerTo.NetworkId, out var networkTunnels);
            if (found == false)
            {
                peerFrom = null;
                return false;
            }

            // The peers of every tunnel in that network are searched, and the first match wins.
            // Duplicates are allowed here, unlike in TryGetDestinationPeer.
            peerFrom = networkTunnels
                .SelectMany(x => x.MerakiVpnPeers)
                .FirstOrDefault(p => p.NetworkId == from.NetworkId);

            return peerFrom != null;
        }
    }
}

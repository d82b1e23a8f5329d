/*
 * Finds the Meraki VPN peer in a tunnel stats record whose network id matches the one given.
 */
using System.Linq;
using Ralnovex.Driver.Meraki.Api.v1.Dto;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public static class TunnelStatsExtensions
    {
        public static bool TryGetSourcePeer(this TunnelStatsDto from, string networkTo,
            out MerakiTunnelPeerStatsDto peer)
        {
            // A null peer list or no match returns false; more than one match makes
            // SingleOrDefault throw.
            peer = from.MerakiVpnPeers?.SingleOrDefault(p => p.NetworkId == networkTo);
            return peer != null;
        }
    }
}

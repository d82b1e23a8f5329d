/*
 * Treats each child of the controller that is an INetworkDevice with more than hubTunnelThreshold
 * tunnels as a hub, and strips from every hub the tunnels whose DestinationId is not a hub's Id.
 */
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Driver.Network;
using log4net;

namespace Ralnovex.Driver
{
    public static class HubHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(HubHelper));

        public static void RemoveHubToSpokeTunnels(IDevice controller, int hubTunnelThreshold)
        {
            // A child that is not an INetworkDevice yields a null count and fails the Where;
            // ToDictionary throws if two hubs share an Id.
            var hubs = controller.Children
                .Select(x => new { device = x, network = x as INetworkDevice })
                .Where(network => network.network?.Tunnels.Count > hubTunnelThreshold)
                .ToDictionary(device => device.device.Id, dev => dev.device);

            foreach (var hubKvp in hubs)
            {

                if (!(hubKvp.Value is INetworkDevice hub))
                    continue;

                var nonDuplicates = new TunnelCollection();

                log.Info($"{hubKvp.Value.Name} with {hub.Tunnels.Count} tunnels exceeds hubTunnelThreshold will be treated as a hub");

                // Threshold 3, hub A with five tunnels, two to hubs B and C: three are removed.
                // Removal waits until this scan ends, so Tunnels is not changed while enumerated.
                foreach (var tunnel in hub.Tunnels)
                {
                    if (!hubs.TryGetValue(tunnel.DestinationId, out var _))
                    {
                        nonDuplicates.Add(tunnel);
                    }
                }

                foreach (var nonDuplicate in nonDuplicates)
                {
                    hub.Tunnels.Remove(nonDuplicate);
                }
            }
        }
    }
}

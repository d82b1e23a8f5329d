/*
 * Declares one asynchronous discovery call for a named controller and organization; each boolean
 * switches one kind of device or test discovery on or off.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public interface IApiClient
    {
        /// <summary>
        /// The per-switch dictionary is optional and defaults to null, so callers that omit it pass
        /// only the single default detailed-monitoring flag.
        /// </summary>
        Task<DiscoveryData> GetDiscoveryDataAsync(
            bool discoverUplinks,
            bool discoverUplinksPerformanceTests,
            bool discoverSwitches,
            bool defaultSwitchPortDetailedMonitoring,
            bool discoverCellular,
            bool discoverTunnels,
            bool discoverTunnelPerformanceTests,
            string controllerName,
            string organizationName,
            CancellationToken cancellationToken,
            IReadOnlyDictionary<string, bool> switchDetailedMonitorSettings = null);
    }
}

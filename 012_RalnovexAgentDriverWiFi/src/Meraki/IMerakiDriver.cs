/*
 * Extends the generic driver with Meraki organization queries: list all organizations, fetch one
 * by id, and count one organization's devices and networks, returned as a named tuple.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.Meraki
{
    public interface IMerakiDriver : IWiFiDriver
    {
        Task<Organization> GetOrganizationAsync(string id, CancellationToken cancellationToken);
        Task<(int devices, int networks)> GetOrganizationDeviceAndNetworkCountsAsync(string id, CancellationToken cancellationToken);
        Task<IEnumerable<Organization>> GetOrganizationsAsync(CancellationToken cancellationToken);
    }
}

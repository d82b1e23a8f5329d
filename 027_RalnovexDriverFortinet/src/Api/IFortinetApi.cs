/*
 * Most calls name one managed device and its vdom and return a response DTO. Some add an optional
 * filter and timeout, and every method takes a cancellation token. Discovery logs in through
 * Authenticator, reads devices, interfaces, tunnels and health checks through this interface, and
 * disposes it along with itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Fortinet.Api.Dto;

namespace Ralnovex.Driver.Fortinet.Api {
    /// <summary>
    /// The management server's JSON-RPC calls, as FortinetApi makes them.
    /// </summary>
    public interface IFortinetApi : IDisposable {
        Uri BaseUri { get; }

        /// <summary>
        /// The filter defaults to none and the timeout to 60. Discovery calls it unfiltered for
        /// uplinks, and with AvailableInterfacesFilter when it looks for tunnels.
        /// </summary>
        Task<AvailableInterfacesResponse> GetAvailableInterfacesAsync(string device, string vdom, IQueryFilter filter = null, int timeout = 60, CancellationToken cancellationToken = default);

        Task<CpuUtilizationResponse> GetCpuUtilizationAsync(string device, string vdom, CancellationToken cancellationToken = default);

        Task<WanProfileByDeviceResponse> GetWanProfileByDeviceAsync(string device, string vdom, CancellationToken cancellationToken = default);

        Task<DeviceWanHealthCheckResponse> GetDeviceWanHealthCheckAsync(string device, string vdom, IQueryFilter filter = null, int timeout = 60, CancellationToken cancellationToken = default);

        /// <summary>
        /// Overload that takes several device names and no vdom.
        /// </summary>
        Task<DeviceWanHealthCheckResponse> GetDeviceWanHealthCheckAsync(IEnumerable<string> devices, IQueryFilter filter = null, int timeout = 60, CancellationToken cancellationToken = default);

        Task<DevicesResponse> GetDevicesAsync(CancellationToken cancellationToken = default);

        Task<SystemInterfacesResponse> GetSystemInterfacesAsync(string device, string vdom, CancellationToken cancellationToken = default);

        Task<VirtualWanMembersResponse> GetVirtualWanMembersAsync(string device, string vdom, CancellationToken cancellationToken = default);

        Task<VpnIpsecInterfacesResponse> GetVpnIpsecInterfacesAsync(string device, string vdom, CancellationToken cancellationToken = default);

        Task<WanProfilesResponse> GetWanProfilesAsync(CancellationToken cancellationToken = default);

        Task<WanProfileHealthCheckResponse> GetWanProfileHealthCheckAsync(string profileName, string vdom, CancellationToken cancellationToken = default);

        /// <summary>
        /// Login and logout bracket a session; Discovery makes both calls through Authenticator.
        /// </summary>
        Task<LoginResponse> LoginAsync(CancellationToken cancellationToken = default);

        Task<LogoutResponse> LogoutAsync(CancellationToken cancellationToken = default);
    }
}

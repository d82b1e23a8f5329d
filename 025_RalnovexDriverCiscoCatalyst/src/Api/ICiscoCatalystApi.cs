using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.CiscoCatalyst.Api.Dto;
using Newtonsoft.Json.Linq;

namespace Ralnovex.Driver.CiscoCatalyst.Api
{
    /// <summary>
    /// Client for the controller's web API; it owns disposable resources, so dispose it once
    /// polling ends.
    /// </summary>
    public interface ICiscoCatalystApi : IDisposable
    {
        /// <summary>
        /// URI used when accessing the API
        /// </summary>
        Uri BaseUri { get; }

        /// <summary>
        /// While this is true, it is not necessary to authenticate again using <see cref="AuthenticateAsync"/>
        /// </summary>
        bool IsAuthenticated { get; }

        /// <summary>
        /// Authenticate using the interal HTTP client
        /// </summary>
        Task<bool> AuthenticateAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Collect the status of all devices
        /// </summary>
        /// <returns>A collection of devices</returns>
        Task<DeviceStatus[]> GetDevicesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieve the interface data for all cEdge devices
        /// </summary>
        Task<IInterfaceStatus[]> GetCEdgeInterfacesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieve the interface data for all vEdge devices
        /// </summary>
        Task<IInterfaceStatus[]> GetVEdgeInterfacesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieve the status of BDF sessions for all devices in the fabric
        /// </summary>
        /// <param name="cancellationToken">Used to cancel the request prematurely </param>
        /// <returns>List of BFD session data</returns>
        Task<List<BFDSession>> GetBfdSessionsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieve the System status of a device
        /// </summary>
        /// <param name="cancellationToken">Used to cancel the request prematurely </param>
        Task<DeviceSystemStatus> GetDeviceStatus(string deviceId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieve the TunnelStatistics of a device
        /// </summary>
        /// <param name="cancellationToken">Used to cancel the request prematurely </param>
        Task<List<TunnelStatistics>> GetTunnelStatistics(string deviceId,CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieve the AppRoutes Statistics of a device
        /// </summary>
        /// <param name="cancellationToken">Used to cancel the request prematurely </param>
        Task<List<AppRouteStatistics>> GetAppRouteStatistics(string deviceId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieve the interface statistics of a device
        /// </summary>
        /// <param name="cancellationToken">Used to cancel the request prematurely </param>
        Task<IDictionary<string, InterfaceStats>> GetInterfaceStats(string deviceId, CancellationToken cancellationToken =default);

        /// <summary>
        /// Sign out and release authentication cookies
        /// </summary>
        Task LogoutAsync(TimeSpan timeout);
    }
}

/*
 * Declares the client contract that ExtremeApi implements. It covers session handling (login,
 * logout, switching account and the account and authentication state), permission checks, and
 * reads of devices, the location tree, external accounts and per-device WiFi interface statistics.
 * Each operation is asynchronous and takes a CancellationToken.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Extreme.Api
{
    public interface IExtremeApi
    {
        long AccountId { get; }
        bool IsAuthenticated { get; }
        Task<ApiPermissions> CheckPermissionsAsync(HttpMethod method, string uri, CancellationToken cancellationToken);
        Task<IReadOnlyDictionary<string, bool>> CheckPermissionsAsync(CancellationToken cancellationToken);
        Task<ApiTokenDetails> GetApiTokenDetails(CancellationToken cancellationToken);
        Task<List<DeviceInterfaceStats>> GetDeviceWiFiInterfaceStatsAsync(long deviceId, DateTime startTime, DateTime endTime, CancellationToken cancellationToken);
        Task<List<LocationNode>> GetLocationTreeAsync(CancellationToken cancellationToken);
        Task<List<Device>> ListDevicesAsync(CancellationToken cancellationToken);
        Task<List<Device>> ListDevicesAsync(IEnumerable<ListDevicesView> view, CancellationToken cancellationToken);
        Task<List<ExternalAccount>> ListExternalAccounts(CancellationToken cancellationToken);
        Task LoginAsync(string username, string password, CancellationToken cancellationToken);
        Task LogoutAsync(CancellationToken cancellationToken);
        Task SwitchAccountAsync(long id, CancellationToken cancellationToken);
    }
}

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api
{
    /// <summary>
    /// Takes no ticket or session argument, so it keeps its session itself; call AuthenticateAsync
    /// before queries and LogoutAsync when finished.
    /// </summary>
    public interface IUbiquitiApi
    {
        /// <summary>
        /// Authenticates with the Ubiquiti.
        /// Docs: https://ubntwiki.com/products/software/unifi-controller/api
        /// </summary>
        Task AuthenticateAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Logs out of Ubiquiti.
        /// </summary>
        Task LogoutAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets a list of devices.
        /// </summary>
        Task<IList<DeviceDto>> QueryDevicesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets a list of clients.
        /// </summary>
        Task<IList<ClientDto>> QueryClientsAsync(CancellationToken cancellationToken);
    }
}

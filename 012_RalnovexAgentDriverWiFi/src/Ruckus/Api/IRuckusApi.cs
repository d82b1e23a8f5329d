using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9.Dto;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Api
{
    /// <summary>
    /// Every query and LogoutAsync takes the service ticket returned by AuthenticateAsync, so
    /// callers must authenticate first and pass that same ticket through.
    /// </summary>
    public interface IRuckusApi
    {
        /// <summary>
        /// Gets a service ticket which is required for all other API calls.
        /// </summary>
        Task<string> AuthenticateAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Logs us out of Ruckus.
        /// </summary>
        Task LogoutAsync(string serviceTicket, CancellationToken cancellationToken);
        
        /// <summary>
        /// Gets a list of devices.
        /// </summary>
        Task<IList<DeviceDto>> QueryDevicesAsync(string serviceTicket, CancellationToken cancellationToken);
        
        /// <summary>
        /// Gets a list of clients.
        /// </summary>
        Task<IList<ClientDto>> QueryClientsAsync(string serviceTicket, CancellationToken cancellationToken);
    }
}

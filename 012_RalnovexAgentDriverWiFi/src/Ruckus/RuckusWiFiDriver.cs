using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Api;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Models;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus
{
    /// <summary>
    /// Reads a SmartZone controller: a service ticket, its access points and clients, the model
    /// that ModelBuilder makes of them, then logout. GetAccessPointsAsync answers the last model
    /// read, RefreshAsync reads it again.
    /// </summary>
    public sealed class RuckusWiFiDriver : IWiFiDriver
    {
        private readonly IRuckusApi api;
        private readonly ILog log;
        /// <summary>
        /// One read of the controller at a time; both public methods wait on it.
        /// </summary>
        private readonly SemaphoreSlim refreshSemaphore = new SemaphoreSlim(1, 1);
        private List<RuckusAccessPoint> model;

        public RuckusWiFiDriver(IRuckusApi api, ILog log)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public async Task<IEnumerable<IAccessPoint>> GetAccessPointsAsync(CancellationToken cancellationToken)
        {
            // Taken before try, so a cancelled wait never releases a slot it did not take.
            await refreshSemaphore.WaitAsync(cancellationToken);
            try
            {
                // The first call reads the model; later calls answer it until RefreshAsync
                // replaces it. A failed read leaves model null, so the next call reads again.
                return model ?? (model = await QueryModelAsync(cancellationToken));
            }
            finally
            {
                refreshSemaphore.Release();
            }
        }

        public async Task RefreshAsync(CancellationToken cancellationToken)
        {
            await refreshSemaphore.WaitAsync(cancellationToken);
            try
            {
                // If the read throws, the previous model stays.
                model = await QueryModelAsync(cancellationToken);
            }
            finally
            {
                refreshSemaphore.Release();
            }
        }

        private async Task<List<RuckusAccessPoint>> QueryModelAsync(CancellationToken cancellationToken)
        {
            log.Info("Querying access points for Ruckus controller");
            var ticket = await api.AuthenticateAsync(cancellationToken);
            try
            {
                // Both queries run at once on the same ticket.
                var devices = api.QueryDevicesAsync(ticket, cancellationToken);
                var clients = api.QueryClientsAsync(ticket, cancellationToken);
                // If either fails, WhenAll throws and the logout in finally still runs.
                await Task.WhenAll(devices, clients);
                // Clients without an apMac belong to no access point and are dropped.
                var clientsByAccessPoint = ModelBuilder.ToClientsByAccessPoint(clients.Result.Where(client => client.ApMac != null));
                // An access point with no clients, or without an apMac, gets an empty list.
                return devices.Result
                    .Select(device => ModelBuilder.ToModel(device, device.ApMac != null && clientsByAccessPoint.TryGetValue(device.ApMac, out var own) ? own : new List<Api.v9.Dto.ClientDto>()))
                    .ToList();
            }
            finally
            {
                try
                {
                    // CancellationToken.None, so a cancelled read still deletes the ticket.
                    await api.LogoutAsync(ticket, CancellationToken.None);
                }
                catch (Exception exception)
                {
                    // A failed logout is only logged, so it neither hides the exception of the
                    // read nor fails a good one.
                    log.Debug("Could not log out", exception);
                }
            }
        }
    }
}

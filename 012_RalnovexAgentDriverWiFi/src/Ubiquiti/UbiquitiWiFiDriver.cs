/*
 * Builds a list of Ubiquiti access points from the controller API and caches it.
 * GetAccessPointsAsync returns the cached list when there is one and otherwise queries;
 * RefreshAsync always queries and replaces the cache. Both hold a one-slot semaphore, so only one
 * read or rebuild runs at a time. Each query logs in, fetches devices and clients concurrently,
 * builds the model with ModelBuilder, then logs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Models;
using log4net;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti
{
    public sealed class UbiquitiWiFiDriver : IWiFiDriver
    {
        private readonly IUbiquitiApi api;
        private readonly ILog log;
        private readonly SemaphoreSlim refreshSemaphore;
        /// <summary>
        /// Null until the first successful query. A failed query leaves the previous list in place.
        /// </summary>
        private List<UbiquitiAccessPoint> model;

        public UbiquitiWiFiDriver(IUbiquitiApi api, ILog log)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            refreshSemaphore = new SemaphoreSlim(1, 1);
        }

        public async Task<IEnumerable<IAccessPoint>> GetAccessPointsAsync(CancellationToken cancellationToken)
        {
            // The wait sits before the try, so a cancelled wait never releases a slot it did not
            // take.
            await refreshSemaphore.WaitAsync(cancellationToken);

            try
            {
                if (model != null)
                {
                    log.Info("Returning cached model for Ubiquiti controller");
                    // Every caller gets the same list instance. RefreshAsync replaces the
                    // reference rather than changing the list.
                    return model;
                }

                var aps = await QueryModelAsync(cancellationToken).ConfigureAwait(false);

                model = aps.ToList();

                return model;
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
                var aps = await QueryModelAsync(cancellationToken).ConfigureAwait(false);

                model = aps.ToList();
            }
            finally
            {
                refreshSemaphore.Release();
            }
        }

        private async Task<IList<UbiquitiAccessPoint>> QueryModelAsync(CancellationToken cancellationToken)
        {
            log.Info("Querying access points for Ubiquiti controller");

            try
            {
                // Login must finish before the queries, because it resolves the site name they
                // use.
                await api.AuthenticateAsync(cancellationToken);
            }
            catch (Exception)
            {
                log.Debug("Login Failed");
                throw;
            }

            try
            {
                var devicesTask = QueryDeviceListAsync(cancellationToken);
                var clientsTask = QueryClientListAsync(cancellationToken);

                // Devices and clients are fetched concurrently. If either fetch fails, WhenAll
                // rethrows and logout is skipped.
                await Task.WhenAll(devicesTask, clientsTask);

                var accessPoints = ModelBuilder.ToModel(devicesTask.Result, clientsTask.Result);

                try
                {
                    // A failed logout is only logged, so the built model is still returned.
                    await api.LogoutAsync(cancellationToken);
                }
                catch (Exception)
                {
                    log.Debug("Could not log out");
                }

                return accessPoints;
            }
            catch (Exception ex)
            {
                log.Debug($"Could not query Ubiquiti device: {ex}");
                throw;
            }
        }

        private async Task<IList<ClientDto>> QueryClientListAsync(CancellationToken cancellationToken)
        {
            var response = await api.QueryClientsAsync(cancellationToken);

            // Clients with no AP MAC are dropped before the model is built.
            var clients = response
                .Where(client => client.ApMac != null)
                .ToList();

            log.Debug($"Found {clients.Count} clients.");

            return clients;
        }

        private async Task<IList<DeviceDto>> QueryDeviceListAsync(CancellationToken cancellationToken)
        {
            var response = await api.QueryDevicesAsync(cancellationToken);

            // Only devices whose Type is exactly "uap" are kept as access points; other device
            // types are left out.
            var accessPoints = response
                .Where(device => device.Type == "uap")
                .ToList();

            log.Debug($"Queried access point list. Found {accessPoints.Count} access points.");

            return accessPoints;
        }
    }
}

/*
 * Builds and caches Aerohive access points, with their wireless clients, by querying the Aerohive
 * API. Device and client lists are fetched at the same time and filtered, then merged by
 * ModelFactory. Each resulting access point is passed to the shared traffic state before that
 * state is cleaned. GetAccessPointsAsync queries only when nothing is cached yet, while
 * RefreshAsync always queries again and replaces the cache. Both hold the same one-slot semaphore,
 * so queries and assignments of the cached model never overlap.
 */
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Clients;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Devices;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Models;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.v2
{
    /// <summary>
    /// Represents a object that can query the Aerohive system.
    /// </summary>
    public sealed class AerohiveWiFiDriver : IWiFiDriver
    {
        private readonly IAerohiveApi api;
        private readonly bool includeSimulatedData;
        private readonly ILog log;
        /// <summary>
        /// Lets one caller at a time check, query and assign the model, so concurrent first calls
        /// cannot start duplicate queries.
        /// </summary>
        private readonly SemaphoreSlim refreshSemaphore;
        /// <summary>
        /// Kept across queries so each query adds to the same state; built with a one-day expiry.
        /// </summary>
        private readonly AerohiveTrafficState trafficState;
        /// <summary>
        /// Null until the first successful query, then replaced by assignment on each later
        /// successful query.
        /// </summary>
        private List<AerohiveAccessPoint> model;

        /// <summary>
        /// Initializes a new instance of <see cref="AerohiveWiFiDriver"/>
        /// </summary>
        /// <param name="api">The client used to query the Aerohive system.</param>
        /// <param name="log"></param>
        /// <param name="includeSimulatedData"></param>
        public AerohiveWiFiDriver(IAerohiveApi api, ILog log, bool includeSimulatedData)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.includeSimulatedData = includeSimulatedData;
            trafficState = new AerohiveTrafficState(TimeSpan.FromDays(1));
            refreshSemaphore = new SemaphoreSlim(1, 1);
        }


        /// <summary>
        /// The first call pays for the query, and later calls return the same cached list until
        /// RefreshAsync replaces it. If the query throws, model stays null and the next call tries
        /// again.
        /// </summary>
        public async Task<IEnumerable<IAccessPoint>> GetAccessPointsAsync(CancellationToken cancellationToken)
        {
            // Awaited before the try block, so a cancelled wait never reaches the finally and
            // releases a slot it did not take.
            await refreshSemaphore.WaitAsync(cancellationToken);
            try
            {
                if (model == null)
                {
                    IList<AerohiveAccessPoint> result = await QueryModelAsync(cancellationToken);
                    model = result.ToList();
                }

                return model;
            }
            finally
            {
                refreshSemaphore.Release();
            }
        }

        /// <summary>
        /// Always queries again. If the query throws, the previous model is kept, because
        /// assignment happens only after success.
        /// </summary>
        public async Task RefreshAsync(CancellationToken cancellationToken)
        {
            await refreshSemaphore.WaitAsync(cancellationToken);
            try
            {
                IList<AerohiveAccessPoint> result = await QueryModelAsync(cancellationToken);
                model = result.ToList();
            }
            finally
            {
                refreshSemaphore.Release();
            }
        }

        private async Task<IList<AerohiveAccessPoint>> QueryModelAsync(CancellationToken cancellationToken)
        {
            log.Debug("Querying Aerohive model.");
            try
            {
                Task<IList<ListDevicesResponse>> deviceTask = QueryDeviceListAsync(cancellationToken);
                Task<IList<ListClientsResponse>> clientTask = QueryClientListAsync(cancellationToken);

                // Both requests run at once. WhenAll rethrows a failure from either, which the
                // catch below logs and rethrows.
                await Task.WhenAll(deviceTask, clientTask);
                IList<AerohiveAccessPoint> result = ModelFactory.ToModel(deviceTask.Result, clientTask.Result);

                foreach (AerohiveAccessPoint accessPoint in result)
                {
                    trafficState.SetTraffic(accessPoint);
                }
                // Called once, after every access point from this query has been passed to
                // SetTraffic.
                trafficState.Clean();

                log.Write(result);

                return result;
            }
            catch (Exception e)
            {
                log.DebugFormat("Could not query aerohive device: {0}", e);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        private async Task<IList<ListClientsResponse>> QueryClientListAsync(CancellationToken cancellationToken)
        {
            log.Debug("Querying client list.");
            IEnumerable<ListClientsResponse> clients = await api.QueryClientsAsync(cancellationToken);

            // Only clients that are both connected and wireless are kept, so wired or disconnected
            // clients never reach the model.
            List<ListClientsResponse> wirelessClients = clients.Where(client => client.Connected && client.ConnectionType == ConnectionType.Wireless).ToList();
            log.DebugFormat("Found {0} clients.", wirelessClients.Count);
            return wirelessClients;
        }

        private async Task<IList<ListDevicesResponse>> QueryDeviceListAsync(CancellationToken cancellationToken)
        {
            log.Debug("Querying access point list.");
            IEnumerable<ListDevicesResponse> deviceData = await api.QueryDevicesAsync(cancellationToken);
            // Simulated devices pass only when includeSimulatedData is set. The model name must
            // start with "AP" in any case, so "ap230" passes and "SR2024" does not.
            List<ListDevicesResponse> devices = deviceData
                .Where(device => includeSimulatedData || device.SimType == SimType.Real)
                .Where(device => device.Model.StartsWith("AP", StringComparison.OrdinalIgnoreCase))
                .ToList();
            log.DebugFormat("Queried access point list. Found {0} access points: ", devices.Count);
            // Second filtering pass, applied after the type and model filters.
            IList<ListDevicesResponse> cleanedList = RemoveInvalidDevices(devices);
            log.DebugFormat("Cleaned access point list. Remaining {0} valid access points: ", cleanedList.Count);
            return cleanedList;
        }

        /// <summary>
        /// Removes access points that are new or with a MAC address of '000000000000'.
        /// </summary>
        /// <param name="deviceList"></param>
        /// <returns></returns>
        private IList<ListDevicesResponse> RemoveInvalidDevices(List<ListDevicesResponse> deviceList)
        {
            // A device stays only if its management status is not New and its MAC differs from the
            // parsed all-zero address; failing either test removes it.
            List<ListDevicesResponse> filteredList = deviceList
                .Where(device => device.MgmtStatus != ManagementStatus.New &&
                                 !device.MacAddress.Equals(PhysicalAddress.Parse("000000000000")))
                .ToList();
            return filteredList;
        }
    }
}

/*
 * Builds a cached list of Meraki wireless access points, with their statuses and wireless clients,
 * for one organization or for every organization the API returns, and answers organization lookups
 * and device counts. GetAccessPointsAsync loads the list once and RefreshAsync rebuilds it; both
 * hold the same semaphore, so at most one rebuild runs at a time and the list is never swapped
 * while it is being read. A rebuild fetches devices and statuses per organization in parallel. It
 * then fetches clients per network for the time since the previous rebuild, joins everything by
 * serial and updates the shared traffic state. Per-organization and per-network failures are
 * logged and skipped, while cancellation always propagates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Meraki.Models;
using Ralnovex.Driver;
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using log4net;
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Meraki.v1
{
    public sealed class MerakiWiFiDriver : IMerakiDriver
    {
        private readonly IMerakiApi api;
        private readonly ILog log;
        /// <summary>
        /// A null or empty id makes every rebuild query all organizations the API returns instead
        /// of one.
        /// </summary>
        private readonly string organizationId;
        /// <summary>
        /// Single-slot semaphore that serializes the lazy load and explicit refreshes over the
        /// model field.
        /// </summary>
        private readonly SemaphoreSlim refreshSemaphore;
        private readonly MerakiTrafficState trafficState;
        /// <summary>
        /// Start of the client window for the next rebuild; each rebuild moves it to its own start
        /// time.
        /// </summary>
        private DateTime lastQueryDate;
        /// <summary>
        /// Stays null until the first successful rebuild, which is how GetAccessPointsAsync knows
        /// to load.
        /// </summary>
        private List<AccessPoint> model;

        public MerakiWiFiDriver(string organizationId, IMerakiApi api, ILog log)
        {
            this.organizationId = organizationId;
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.log = log ?? throw new ArgumentNullException(nameof(log));

            this.refreshSemaphore = new SemaphoreSlim(1, 1);
            // Starting one day back makes the first rebuild ask for about 24 hours of clients; a
            // refresh five minutes later asks for about five minutes.
            this.lastQueryDate = DateTime.UtcNow - TimeSpan.FromDays(1);
            this.trafficState = new MerakiTrafficState(TimeSpan.FromDays(1));
        }

        /// <summary>
        /// Returns null only when the API answers with HTTP 404; any other error propagates to the
        /// caller.
        /// </summary>
        public async Task<Organization> GetOrganizationAsync(string id, CancellationToken cancellationToken)
        {
            try
            {
                var organization = await api
                    .GetOrganizationAsync(id, new LogContext(), cancellationToken);

                return new Organization(organization.Id, organization.Name, isQueryable: true);
            }
            catch (System.Web.HttpException e) when (e.GetHttpCode() == 404)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists organizations, then starts one detail request per organization at once, so a slow
        /// organization does not delay the others.
        /// </summary>
        public async Task<IEnumerable<Organization>> GetOrganizationsAsync(CancellationToken cancellationToken)
        {
            var organizations = await api.GetOrganizationsAsync(new LogContext(), cancellationToken);

            var organizationQueries = organizations
                .Select(org => new
                {
                    Organization = org,
                    Task = api.GetOrganizationAsync(org.Id, new LogContext(), cancellationToken)
                })
                .ToList();

            try
            {
                // WhenAll rethrows only one of the failures, so each task's own status is read
                // afterwards instead of relying on the exception.
                await Task.WhenAll(organizationQueries.Select(q => q.Task));
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                // Even if some queries fail, we still continue to return the successfully queried organization ids
            }

            // An organization is marked queryable only if its own detail request ran to
            // completion; failed or cancelled ones are still listed, just not queryable.
            return organizationQueries
                .Select(
                    query =>
                        new Organization(
                            id: query.Organization.Id,
                            name: query.Organization.Name,
                            isQueryable: query.Task.Status == TaskStatus.RanToCompletion))
                .ToList();
        }

        /// <summary>
        /// Returns the cached list itself, not a copy; callers all share the instance that the next
        /// refresh replaces.
        /// </summary>
        public async Task<IEnumerable<IAccessPoint>> GetAccessPointsAsync(CancellationToken cancellationToken)
        {
            await refreshSemaphore.WaitAsync(cancellationToken);

            try
            {
                // If the rebuild throws, model stays null and the next call tries again.
                if (model == null)
                {
                    log.Debug("Refreshing model.");
                    var queryResult =
                        await QueryModelAsync(organizationId, cancellationToken)
                            .ConfigureAwait(
                                false);
                    model = queryResult.ToList();
                }
                else
                {
                    log.Debug("Using cached model.");
                }

                return model;
            }
            finally
            {
                refreshSemaphore.Release();
            }
        }

        /// <summary>
        /// Item one is the device count and item two the network count, as produced by
        /// CountDevicesFromDeviceListAsync.
        /// </summary>
        public async Task<(int, int)> GetOrganizationDeviceAndNetworkCountsAsync(string id,
            CancellationToken cancellationToken)
        {
            var (deviceCount, networkCount) =
                await CountDevicesFromDeviceListAsync(id, cancellationToken);

            return (deviceCount, networkCount);
        }

        /// <summary>
        /// Rebuilds unconditionally. Model is assigned only after the query succeeds, so a failed
        /// refresh keeps the previous list.
        /// </summary>
        public async Task RefreshAsync(CancellationToken cancellationToken)
        {
            await refreshSemaphore.WaitAsync(cancellationToken);

            try
            {
                log.Debug("Refreshing model.");
                var queryResult =
                    await QueryModelAsync(organizationId, cancellationToken)
                        .ConfigureAwait(
                            false);
                model = queryResult.ToList();
            }
            finally
            {
                refreshSemaphore.Release();
            }
        }

        /// <summary>
        /// Both comparers treat records as equal when their serials match ignoring case; they drive
        /// deduplication and duplicate logging.
        /// </summary>
        static readonly IEqualityComparer<DeviceDto> deviceComparer = CreateDeviceComparer();

        static readonly IEqualityComparer<DeviceStatusDto> deviceStatusComparer = CreateDeviceStatusComparer();

        private async Task<IList<AccessPoint>> QueryModelAsync(string queryOrganizationId,
            CancellationToken cancellationToken)
        {
            try
            {
                // The window is advanced before the queries run, so even a failed rebuild moves
                // the start of the next client window.
                var newQueryDate = DateTime.UtcNow;
                var period = newQueryDate - lastQueryDate;
                lastQueryDate = newQueryDate;

                var organizationIds = !string.IsNullOrEmpty(queryOrganizationId)
                    ? new[] { queryOrganizationId }
                    : await QueryOrganizationIds(cancellationToken);

                // Statuses and devices are both started before either is awaited, so the two sets
                // of requests overlap.
                var deviceStatuses = QueryDeviceStatusesAsync(organizationIds, cancellationToken);
                var devices = QueryOrganizationDevicesAsync(organizationIds, cancellationToken);

                // Neither task throws for a failed organization, because each catches
                // per-organization errors; they throw only on cancellation.
                await Task.WhenAll(new Task[] { deviceStatuses, devices });

                // Devices are already filtered to access points, so only networks holding an
                // access point are queried for clients.
                var networkIds = devices.Result.Select(device => device.NetworkId).Distinct().ToList();

                var clients = await QueryOnlineWirelessClientsAsync(networkIds, period, cancellationToken)
                    .ConfigureAwait(false);

                var aps = QueryAccessPointModels(devices.Result, deviceStatuses.Result, clients);
                // Each MerakiAccessPoint is cast to AccessPoint, the element type the cached model
                // holds.
                return aps.Cast<AccessPoint>().ToList();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                log.DebugFormat("Could not query Meraki device: {0}", e);
                throw;
            }
        }

        private IList<MerakiAccessPoint> QueryAccessPointModels(IEnumerable<DeviceDto> devices,
            IEnumerable<DeviceStatusDto> statuses, IList<MerakiClient> clients)
        {
            // Statuses arrive already reduced to one per serial by the serial comparer.
            var statusLookup = statuses.ToDictionary(status => status.Serial);

            var accessPoints = devices
                .Select(device =>
                {
                    // A device with no matching status is dropped; three devices with statuses for
                    // two of them yield two access points.
                    if (!statusLookup.TryGetValue(device.Serial, out var deviceStatus))
                    {
                        return null;
                    }

                    return ModelBuilder.ToModel(device, deviceStatus);
                })
                .Where(accessPoint => accessPoint != null)
                .ToList();

            // Combines the access points with the client list into the final models.
            var aps = ModelBuilder.ToModel(accessPoints, clients);

            foreach (var ap in aps)
            {
                trafficState.SetTraffic(ap);
            }

            // Clean runs once after every access point has had its traffic set in the shared
            // state.
            trafficState.Clean();

            return aps;
        }

        /// <summary>
        /// Sends one client request per network, covering the given period, and merges the clients
        /// of all networks that answered.
        /// </summary>
        private async Task<IList<MerakiClient>> QueryOnlineWirelessClientsAsync(IEnumerable<string> networkIds,
            TimeSpan period, CancellationToken cancellationToken)
        {
            var clientQueries = new Dictionary<string, Task<IList<NetworkClientDto>>>();

            foreach (var networkId in networkIds)
            {
                var query = api.GetNetworkWirelessClientsAsync(networkId, period, new LogContext(), cancellationToken);
                // Dictionary.Add would throw on a repeated network id; the caller passes distinct
                // ids.
                clientQueries.Add(networkId, query);
            }

            try
            {
                await Task.WhenAll(clientQueries.Values).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Only the message is logged, at info level, and the method continues with
                // whichever networks succeeded.
                log.InfoFormat("Unable to query clients: {0}", e.Message);
            }

            // The catch above also swallows cancellation, so this check makes a cancelled run stop
            // here instead of returning partial data.
            cancellationToken.ThrowIfCancellationRequested();

            var clients = new List<MerakiClient>();

            foreach (var query in clientQueries)
            {
                // Networks whose request faulted or was cancelled contribute no clients.
                if (query.Value.Status != TaskStatus.RanToCompletion)
                {
                    continue;
                }

                foreach (var networkClient in query.Value.Result)
                {
                    var client = ModelBuilder.ToModel(networkClient);

                    clients.Add(client);
                }
            }

            return clients;
        }

        private async Task<(int, int)> CountDevicesFromDeviceListAsync(string id, CancellationToken cancellationToken)
        {
            var devices = await api.GetOrganizationDevicesAsync(id, new LogContext(), cancellationToken)
                .ConfigureAwait(false);

            // Counts cellular gateways, SD-WAN devices, switches and access points; others are
            // ignored. Four devices, of which three qualify in networks N1, N1 and N2, give (3,
            // 2).
            var filteredDevices = devices
                .Select(device => new { Device = device })
                .Where(device => device.Device.IsCellularGateway
                                 || device.Device.IsSdWanDevice
                                 || device.Device.IsSwitch
                                 || device.Device.IsWirelessAccessPointDevice);

            // The filtered query is deferred, so it is evaluated twice, once per count.
            return (filteredDevices.Count(), filteredDevices.Select(device => device.Device.NetworkId).Distinct().Count());
        }

        private static IEqualityComparer<DeviceDto> CreateDeviceComparer()
        {
            return new GenericEqualityComparer<DeviceDto>((a, b) =>
                string.Equals(a.Serial, b.Serial, StringComparison.OrdinalIgnoreCase));
        }

        private static IEqualityComparer<DeviceStatusDto> CreateDeviceStatusComparer()
        {
            return new GenericEqualityComparer<DeviceStatusDto>((a, b) =>
                string.Equals(a.Serial, b.Serial, StringComparison.OrdinalIgnoreCase));
        }


        /// <summary>
        /// Queries every organization's device list in parallel and returns access points only, one
        /// per serial.
        /// </summary>
        private async Task<IList<DeviceDto>> QueryOrganizationDevicesAsync(IEnumerable<string> organizationIds,
            CancellationToken cancellationToken)
        {
            var devicesTasks = organizationIds
                .Select(id => api.GetOrganizationDevicesAsync(id, new LogContext(), cancellationToken))
                .ToList();

            try
            {
                await Task.WhenAll(devicesTasks).ConfigureAwait(false);
            }
            catch (Exception)
            {
                var errors = devicesTasks
                    .Where(q => q.Exception?.InnerException != null)
                    .Select(q => q.Exception.InnerException);

                if (log.IsInfoEnabled)
                {
                    foreach (var error in errors)
                    {
                        log.InfoFormat("Unable to query devices: {0}", error.Message);
                    }
                }
            }

            // Restores cancellation after the catch-all above.
            cancellationToken.ThrowIfCancellationRequested();

            // Only tasks that completed are read. Reading Result on a faulted or cancelled task would
            // throw again.
            var organizationDevices = devicesTasks
                .Where(query => query.Status == TaskStatus.RanToCompletion)
                .SelectMany(query => query.Result).ToList();

            // Duplicates are logged before Distinct so the log shows every copy that was received.
            LogDuplicates(organizationDevices, nameof(QueryOrganizationDevicesAsync), deviceComparer);

            // Distinct keeps the first device per serial ignoring case, so serials "AB1" and "ab1"
            // count as one device.
            var accessPoints = organizationDevices.Distinct(deviceComparer).Where(device => device.IsWirelessAccessPointDevice).ToList();

            return accessPoints;
        }

        /// <summary>
        /// Same per-organization pattern as the device query, but keeps statuses of all device
        /// types, not just access points.
        /// </summary>
        private async Task<IList<DeviceStatusDto>> QueryDeviceStatusesAsync(IEnumerable<string> organizationIds,
            CancellationToken cancellationToken)
        {
            var deviceStatusesQueries = organizationIds
                .Select(id => api.GetOrganizationDevicesStatusesAsync(id, null, new LogContext(), cancellationToken))
                .ToList();

            try
            {
                await Task.WhenAll(deviceStatusesQueries).ConfigureAwait(false);
            }
            catch (Exception)
            {
                var errors = deviceStatusesQueries
                    .Where(q => q.Exception?.InnerException != null)
                    .Select(q => q.Exception.InnerException);

                if (log.IsInfoEnabled)
                {
                    foreach (var error in errors)
                    {
                        log.InfoFormat("Unable to query device statuses: {0}", error.Message);
                    }
                }
            }

            // Restores cancellation after the catch-all above.
            cancellationToken.ThrowIfCancellationRequested();

            var organizationDeviceStatuses = deviceStatusesQueries
                .Where(query => query.Status == TaskStatus.RanToCompletion)
                .SelectMany(query => query.Result).ToList();

            LogDuplicates(organizationDeviceStatuses, nameof(QueryDeviceStatusesAsync), deviceStatusComparer);

            // One status per serial, which the join in QueryAccessPointModels depends on.
            var deviceStatuses = organizationDeviceStatuses.Distinct(deviceStatusComparer).ToList();

            return deviceStatuses;
        }

        /// <summary>
        /// Used when no organization id was configured; every organization the API returns is
        /// queried.
        /// </summary>
        private async Task<IList<string>> QueryOrganizationIds(CancellationToken cancellationToken)
        {
            var organizations = await api.GetOrganizationsAsync(new LogContext(), cancellationToken).ConfigureAwait(false);
            var organizationIds = organizations.Select(organization => organization.Id).ToList();
            return organizationIds;
        }

        private void LogDuplicates<T>(IEnumerable<T> objects, string callingMethod, IEqualityComparer<T> comparer)
        {
            // Skips the grouping and JSON work entirely unless info logging is on.
            if (!log.IsInfoEnabled)
            {
                return;
            }

            // Groups by the given comparer and keeps all members of every group with more than
            // one, the first copy included; serials A, B and a log both A and a.
            var duplicatesQuery = objects
                .GroupBy(g => g, comparer)
                .Where(g => g.Count() > 1)
                .SelectMany(g => g.Select(x => x)).ToList();

            if (duplicatesQuery.Any())
            {
                var duplicatesAsString = JsonConvert.SerializeObject(duplicatesQuery);
                log.InfoFormat("Possible duplicate found in {0}. Duplicates: {1}", callingMethod, duplicatesAsString);
            }
        }
    }
}

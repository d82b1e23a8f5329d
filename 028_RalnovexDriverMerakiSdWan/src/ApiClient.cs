/*
 * Collects a Meraki organization's data in one concurrent pass through IMerakiApi and bundles it
 * into a DiscoveryData: the organization, its networks, devices, availability and inventory, plus
 * optional uplink, bandwidth, switch port, cellular, tunnel and license data.
 * GetDiscoveryDataAsync starts independent queries at once and chains dependent ones as
 * continuations on the tasks whose results they need. It then awaits all of them before reading
 * any result. Disabled product lines get shared static empty collections, and several query
 * helpers log a failure and return null instead of throwing. Per-network bandwidth settings are
 * cached in a MemoryCache held by each instance, with an absolute lifetime set at construction.
 */
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Tasks;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Meraki.SdWan
{

	class ApiClient : IApiClient
	{
		/// <summary>
		/// Requires a non-null organization id and api, and a strictly positive cache lifetime; a
		/// zero or negative TimeSpan throws ArgumentOutOfRangeException.
		/// </summary>
		public ApiClient(string organizationId, TimeSpan cacheExpiration, IMerakiApi api)
		{
			this.organizationId = organizationId ?? throw new ArgumentNullException(nameof(organizationId));
			if (cacheExpiration <= TimeSpan.Zero)
				throw new ArgumentOutOfRangeException(nameof(cacheExpiration));
			this.cacheExpiration = cacheExpiration;
			this.api = api ?? throw new ArgumentNullException(nameof(api));

			// Each ApiClient creates its own MemoryCache instance, so cached bandwidth settings
			// are not shared between clients even though the name is the same.
			bandwidthCache = new MemoryCache("Meraki.Bandwidth.Cache");
		}

		#region MerakiApiClient

		/// <summary>
		/// Retrieves discovery data for the cloud environment associated with this MACHINE NAME environment.
		/// </summary>
		/// <returns>Returns discovery data for the cloud environment.</returns>
		public async Task<DiscoveryData> GetDiscoveryDataAsync(
			bool discoverUplinks, bool discoverUplinksPerformanceTests,
			bool discoverSwitches, bool defaultSwitchPortDetailedMonitoring,
			bool discoverCellular,
			bool discoverTunnels, bool discoverTunnelPerformanceTests,
			string controllerName, string organizationName,
			CancellationToken cancellationToken, IReadOnlyDictionary<string, bool> switchDetailedMonitorSettings = null)
		{
			// DiscoveryItemId is the first 8 characters of a fresh GUID. The same context goes to
			// every API call, so all log entries from one discovery run carry one tag.
			LogContext logContext = new LogContext
			{
				{ "DiscoveryItemId", Guid.NewGuid().ToString().Substring(0, 8) },
				{ "ControllerName", controllerName },
				{ "Organization", organizationName }
			};

			// Get initial organization data
			Task<OrganizationDto> organizationTask           = api.GetOrganizationAsync(organizationId, logContext, cancellationToken);
			// These base queries are started without awaiting, so they run concurrently with each
			// other and with the optional queries below.
			Task<IList<DeviceDto>> devicesTask               = api.GetOrganizationDevicesAsync(organizationId, logContext, cancellationToken);
			Task<IList<DeviceAvailabilityDto>> deviceAvailabilitiesTask = api.GetOrganizationDevicesAvailabilitiesAsync(organizationId, null, logContext, cancellationToken);
			Task<IList<NetworkDto>> networksTask             = api.GetOrganizationNetworksAsync(organizationId, logContext, cancellationToken);
			Task<IList<InventoryDto>> inventoryTask          = api.GetOrganizationInventoryDevicesAsync(organizationId, logContext, cancellationToken);

			// Queries per product line
			Task<IReadOnlyDictionary<string, OrganizationDeviceUplinkDto>> uplinksTask         = discoverUplinks ? QueryUplinksAsync(logContext, cancellationToken) : Task.FromResult(emptyUplinks);
			// When a product line is disabled, an already completed task over a static empty
			// collection stands in. The final WhenAll and the DiscoveryData construction then see
			// a non-null value without an API call.
			Task<IReadOnlyList<UplinkLossAndLatencyDto>> uplinkLossAndLatencyTask              = discoverUplinksPerformanceTests ? QueryUplinkLossAndLatencyAsync(logContext, cancellationToken) : Task.FromResult(emptyUplinkLossAndLatency);
			Task<IReadOnlyDictionary<string, List<MerakiSwitchPort>>> switchPortsTask          = discoverSwitches ? QuerySwitchPortsAsync(logContext, cancellationToken) : Task.FromResult(emptySwitchPorts);
			Task<IReadOnlyDictionary<string, CellularGatewayStatusDto>> cellularStatusesTask   = discoverCellular ? QueryCellularGatewayStatusesAsync(logContext, cancellationToken) : Task.FromResult(emptyCellularGatewayStatuses);

			// Queries makred as continuing with devices
			Task<IReadOnlyDictionary<string, UplinkSettingsDto>> bandwidthsTask = discoverUplinks ?
				devicesTask.ContinueWith(parent => QueryBandwidthsAsync(
					parent.Result.Where(device => device.IsSdWanDevice)
						.Select(device => device.NetworkId)
						.Distinct(), logContext, cancellationToken), TaskContinuationOptions.OnlyOnRanToCompletion).Unwrap() :
				Task.FromResult(emptyBandwidths);

			// Other queries
			IReadOnlyDictionary<string, bool> switchDetailedMonitorSettingsLookup = switchDetailedMonitorSettings ?? new Dictionary<string, bool>();
			// This continuation runs even when discoverSwitches is false; it then sees the empty
			// map and returns an empty status map without querying.
			Task<IReadOnlyDictionary<string, List<SwitchPortStatusDto>>> switchPortStatusesTask = switchPortsTask.ContinueWith(parent =>
			{
				// QuerySwitchPortsAsync returns null after a failure; that null is passed on as a
				// null status map rather than treated as empty.
				var all = parent.Result;
				if (all == null)
					return Task.FromResult<IReadOnlyDictionary<string, List<SwitchPortStatusDto>>>(null);
				// A serial missing from the per-switch settings falls back to
				// defaultSwitchPortDetailedMonitoring; a listed serial uses its own value. With no
				// serial selected, no status query is made.
				var enabled = all.Keys.Where(serial => !switchDetailedMonitorSettingsLookup.TryGetValue(serial, out var setting) ? defaultSwitchPortDetailedMonitoring : setting).ToList();
				// Example: for switches A, B and C with settings {A: true, B: false}, a default of
				// false selects only A, and a default of true selects A and C.
				if (enabled.Count == 0)
					return Task.FromResult<IReadOnlyDictionary<string, List<SwitchPortStatusDto>>>(new Dictionary<string, List<SwitchPortStatusDto>>());
				// Unlike the port query, the status query has no catch, so a failure here faults
				// the whole discovery.
				return QuerySwitchPortStatusesAsync(logContext, enabled, cancellationToken);
			}, TaskContinuationOptions.OnlyOnRanToCompletion).Unwrap();
			// With OnlyOnRanToCompletion, a faulted devices or uplinks task cancels this
			// continuation. Unwrap then yields a canceled tunnelsTask, and the WhenAll below
			// throws.
			Task<(IReadOnlyList<TunnelStatusDto>, IReadOnlyDictionary<string, TunnelStatsDto>)> tunnelsTask = discoverTunnels ?
				Task.WhenAll(devicesTask, uplinksTask).ContinueWith(async (parent) =>
				{
					// uplinksTask.Result is null if the uplink query failed; QueryTunnelsAsync
					// then returns null without calling the API.
					var tunnelsQueryTask = QueryTunnelsAsync(logContext,
						discoverUplinks, uplinksTask.Result, devicesTask.Result,
						cancellationToken);

					// The statistics query runs alongside the status query rather than after it.
					var tunnelStatisticsQueryTask = discoverTunnelPerformanceTests
						? QueryTunnelStatisticsAsync(logContext,
							cancellationToken)
						: Task.FromResult(emptyTunnelStatistics);

					// Both inner tasks have finished after this await, so reading Result on the
					// next line does not block.
					await Task.WhenAll(tunnelsQueryTask, tunnelStatisticsQueryTask);
					return (tunnelsQueryTask.Result, tunnelStatisticsQueryTask.Result);
				}, TaskContinuationOptions.OnlyOnRanToCompletion).Unwrap() : Task.FromResult((emptyTunnels, emptyTunnelStatistics));

			// The license overview is fetched only for co-term licensing; otherwise, or when
			// Licensing is null, the result is null.
			Task<LicensesOverviewDto> licensesTask = organizationTask.ContinueWith(async (parent) =>
			{
				if (parent.Result.Licensing != null && parent.Result.Licensing.IsCoTerm)
				{
					return await api.GetOrganizationLicensesOverviewAsync(organizationId, logContext, cancellationToken);
				}

				return null;
			}, TaskContinuationOptions.OnlyOnRanToCompletion).Unwrap();

			// Every Result read below happens after this await, so none of them blocks. If any
			// task faulted or was canceled, the exception surfaces here and no DiscoveryData is
			// built.
			await Task.WhenAll(
				organizationTask,
				networksTask,
				devicesTask,
				deviceAvailabilitiesTask,
				uplinksTask,
				uplinkLossAndLatencyTask,
				bandwidthsTask,
				tunnelsTask,
				switchPortsTask,
				switchPortStatusesTask,
				cellularStatusesTask,
				inventoryTask,
				licensesTask);

			(IReadOnlyList<TunnelStatusDto>, IReadOnlyDictionary<string, TunnelStatsDto>) tunnels = tunnelsTask.Result;
			// Uplinks, loss and latency, tunnels, switch data and cellular statuses may be null
			// here when their query failed, so consumers must tolerate null as well as empty.
			return new DiscoveryData(
				organizationTask.Result,
				networksTask.Result.ToList(),
				devicesTask.Result.ToList(),
				deviceAvailabilitiesTask.Result.ToList(),
				uplinksTask.Result,
				uplinkLossAndLatencyTask.Result,
				bandwidthsTask.Result,
				tunnels.Item1, tunnels.Item2,
				switchPortsTask.Result, switchPortStatusesTask.Result,
				cellularStatusesTask.Result,
				inventoryTask.Result.ToList(),
				licensesTask.Result);
		}

		/// <summary>
		/// Decides whether the VPN status query is worth making, since the API answers 400 when the
		/// organization has no managed devices.
		/// </summary>
		private static bool CouldHaveTunnels(
			bool discoverUplinks,
			IReadOnlyDictionary<string, OrganizationDeviceUplinkDto> uplinks,
			IEnumerable<DeviceDto> devices)
		{
			// Without uplink discovery, the uplinks map is the empty placeholder and tells
			// nothing, so only the presence of an SD-WAN device decides.
			if (!discoverUplinks)
			{
				return devices.Any(device => device.IsSdWanDevice);
			}

			// Example: with uplink discovery on, one SD-WAN device and a single uplink entry whose
			// Uplinks list is empty, the Any below is false and no query is made.
			if ((uplinks.Count > 0) && devices.Any(device => device.IsSdWanDevice))
			{
				// we should be able to determine whether there are any tunnels,
				//   so only return true if there are any tunnels anywhere
				return uplinks.Values.Any(uplink => uplink.Uplinks.Count > 0);
			}

			// Reached with uplink discovery on when either no uplink entries came back or no
			// SD-WAN device exists.
			return false;
		}


		/// <summary>
		/// Queries Meraki for the bandwidth settings for the locations.
		/// The API requires once call per network.
		/// </summary>
		private async Task<IReadOnlyDictionary<string, UplinkSettingsDto>> QueryBandwidthsAsync(IEnumerable<string> networkIds, LogContext logContext, CancellationToken cancellationToken)
		{
			// A concurrent dictionary is needed because several per-network delegates can add
			// results at the same time.
			ConcurrentDictionary<string, UplinkSettingsDto> results = new ConcurrentDictionary<string, UplinkSettingsDto>();
			// maxTasks (16) is passed to TaskLimiter.RunAsync as the concurrency limit. The caller
			// already applies Distinct, so TryAdd does not meet duplicate ids.
			await TaskLimiter.RunAsync(networkIds, maxTasks, async (networkId, token) =>
			{
				var result = await QueryBandwidthsAsync(networkId, logContext, token);
				results.TryAdd(networkId, result);
			}, cancellationToken);

			// Copies into a plain Dictionary snapshot for the caller.
			return results.ToDictionary(item => item.Key, item => item.Value);
		}

		/// <summary>
		/// A cache hit returns the stored settings without an API call; a miss fetches them and
		/// caches them under the network id.
		/// </summary>
		public async Task<UplinkSettingsDto> QueryBandwidthsAsync(string networkId, LogContext logContext, CancellationToken cancellationToken)
		{
			// Meraki does not produce events or api calls when this setting changes, so we need to
			//  cache it instead of updating it every discovery
			UplinkSettingsDto result = (UplinkSettingsDto)bandwidthCache.Get(networkId);
			if (result != null)
			{
				log.DebugFormat("USING: Cached bandwidth data for location {0}", networkId);
				return result;
			}

			result = await api.GetNetworkApplianceTrafficShapingUplinkBandwidthAsync(networkId, logContext, cancellationToken);

			// Example: with a one-hour lifetime, settings fetched at 10:00 UTC expire at 11:00
			// however often they are read, because sliding expiration is off.
			DateTime expirationDateTime = DateTime.UtcNow + cacheExpiration;
			CacheItemPolicy policy = new CacheItemPolicy
			{
				Priority = CacheItemPriority.Default,
				AbsoluteExpiration = expirationDateTime,
				SlidingExpiration = ObjectCache.NoSlidingExpiration
			};
			// Add does not replace an existing entry. If two calls miss at once, both query the
			// API, and the entry added first stays in the cache.
			bandwidthCache.Add(new CacheItem(networkId, result), policy);
			return result;
		}

		/// <summary>
		/// The catch-all covers API errors, cancellation and a duplicate serial from ToDictionary;
		/// each of these is logged and returns null instead of failing discovery.
		/// </summary>
		private async Task<IReadOnlyDictionary<string, CellularGatewayStatusDto>> QueryCellularGatewayStatusesAsync(LogContext logContext, CancellationToken cancellationToken)
		{
			try
			{
				IList<CellularGatewayStatusDto> statuses = await api.GetOrganizationCellularGatewayUplinkStatusesAsync(
					organizationId, logContext, cancellationToken);
				return statuses.ToDictionary(status => status.Serial);
			}
			catch (Exception exception)
			{
				log.ErrorFormat("Failed to query celluar gateways for organization {0}: {1}", organizationId, exception.Message);
				return null;
			}
		}

		/// <summary>
		/// Groups ports by switch serial. Any failure, including a duplicate serial, is logged and
		/// yields null, which the status continuation passes through.
		/// </summary>
		private async Task<IReadOnlyDictionary<string, List<MerakiSwitchPort>>> QuerySwitchPortsAsync(LogContext logContext, CancellationToken cancellationToken)
		{
			try
			{
				IList<PortsBySwitchDto> portDtos = await api.GetOrganizationSwitchPortsBySwitchAsync(organizationId, logContext, cancellationToken);

				return portDtos.ToDictionary(group => group.Serial,
					group => group.Ports.ToList());
			}
			catch (Exception exception)
			{
				log.ErrorFormat("Failed to query switch ports for organization {0}: {1}", organizationId, exception.Message);
				return null;
			}
		}

		/// <summary>
		/// Asks only for the given serials over Poller.PollInterval. A duplicate serial in the
		/// response makes ToDictionary throw, which is not caught.
		/// </summary>
		private async Task<IReadOnlyDictionary<string, List<SwitchPortStatusDto>>> QuerySwitchPortStatusesAsync(LogContext logContext, IEnumerable<string> serials, CancellationToken cancellationToken)
		{
			IList<DeviceSwitchPortStatusDto> portStatusDtos = await api.GetOrganizationSwitchPortsStatusesBySwitchAsync(organizationId, Poller.PollInterval, logContext, serials.ToArray(), cancellationToken).ConfigureAwait(false);

			return portStatusDtos.ToDictionary(status => status.Serial,
					x => x.PortList.ToList());
		}

		/// <summary>
		/// Null inputs come from a failed uplink query. In that case null is returned, marking
		/// tunnels as unknown rather than absent.
		/// </summary>
		private async Task<IReadOnlyList<TunnelStatusDto>> QueryTunnelsAsync(LogContext logContext, bool discoverUplinks, IReadOnlyDictionary<string, OrganizationDeviceUplinkDto> uplinks, IEnumerable<DeviceDto> devices, CancellationToken cancellationToken)
		{
			if (uplinks == null || devices == null)
			{
				return null;
			}

			// This argument throws a 400 BadRequest error when there are no managedDevices allocated to the organizationId
			if (!CouldHaveTunnels(discoverUplinks, uplinks, devices))
			{
				// An empty list, unlike null, records that no tunnels can exist and avoids the 400
				// response.
				return new List<TunnelStatusDto>();
			}

			// Only a 400 is turned into null; any other error propagates and faults tunnelsTask.
			try
			{
				IList<TunnelStatusDto> devicesStatuses = await api.GetOrganizationApplianceVpnStatusesAsync(organizationId, logContext, cancellationToken);
				return devicesStatuses.ToList();
			}
			catch (HttpContentException exc) when (exc.StatusCode == HttpStatusCode.BadRequest)
			{
				//	Please note that 'devices' can be any device in combination with uplink types e.g. mx, mr, ms, others
				//	On the other hand, 'uplinks' are only for mx devices
				log.WarnFormat("Failed to query tunnels. Devices will be discovered without tunnels and performance tests: {0}. Response: {1}", exc.Message, exc.Content);
				return null;
			}
		}

		/// <summary>
		/// Keyed by network id. A duplicate id throws ArgumentException, which the BadRequest
		/// filter does not catch.
		/// </summary>
		private async Task<IReadOnlyDictionary<string, TunnelStatsDto>> QueryTunnelStatisticsAsync(LogContext logContext, CancellationToken cancellationToken)
		{
			try
			{
				IList<TunnelStatsDto> stats = await api.GetOrganizationApplianceVpnStatsAsync(organizationId, logContext, cancellationToken);
				return stats.ToDictionary(stat => stat.NetworkId);
			}
			catch (HttpContentException exc) when (exc.StatusCode == HttpStatusCode.BadRequest)
			{
				//	Please note that 'devices' can be any device in combination with uplink types e.g. mx, mr, ms, others
				//	On the other hand, 'uplinks' are only for mx devices
				log.WarnFormat("Failed to query tunnel statistics. Devices will be discovered without tunnels and performance tests: {0}. Response: {1}", exc.Message, exc.Content);
				return null;
			}
		}

		/// <summary>
		/// Queries Meraki for the uplinks for the organization.
		/// </summary>
		private async Task<IReadOnlyDictionary<string, OrganizationDeviceUplinkDto>> QueryUplinksAsync(LogContext logContext, CancellationToken cancellationToken)
		{
			try
			{
				// Dedupe the received uplinks by serial since there may be another uplink on a different controller
				//   which we need to use as a substitute when forming a tunnel id.
				IList<OrganizationDeviceUplinkDto> uplinks = await api.GetOrganizationApplianceUplinkStatusesAsync(organizationId, logContext, cancellationToken);

				// Keeps the first entry per serial in the order the API returned them, so later
				// duplicates are dropped.
				return uplinks.GroupBy(uplink => uplink.Serial)
					.ToDictionary(group => group.Key, group => group.First());
			}
			catch (Exception exception)
			{
				log.ErrorFormat("Failed to query uplinks for organization {0} : {1}", organizationId, exception.Message);
				return null;
			}
		}


		/// <summary>
		/// Queries for the uplink loss and latency using an observation time period of 5 minutes.
		/// </summary>
		private async Task<IReadOnlyList<UplinkLossAndLatencyDto>> QueryUplinkLossAndLatencyAsync(LogContext logContext, CancellationToken cancellationToken)
		{
			try
			{
				// The cast succeeds for lists such as List<T> or arrays that also implement
				// IReadOnlyList. Otherwise the InvalidCastException is caught below and null is
				// returned.
				return (IReadOnlyList<UplinkLossAndLatencyDto>)await api.GetOrganizationDevicesUplinksLossAndLatencyAsync(organizationId, TimeSpan.FromMinutes(5), logContext, cancellationToken);
			}
			catch (Exception exception)
			{
				log.ErrorFormat("{0}: Failed to query uplinks for uplink loss and latency for organization {1} : {2}", logContext, organizationId, exception.Message);
				return null;
			}
		}

		#endregion

		/// <summary>
		/// One logger shared by all instances.
		/// </summary>
		protected static readonly ILog log = LogManager.GetLogger("ApiClient");

		/// <summary>
		/// These static empty collections are shared by every instance and returned as is for
		/// disabled queries.
		/// </summary>
		private static readonly IReadOnlyDictionary<string, UplinkSettingsDto> emptyBandwidths = new Dictionary<string, UplinkSettingsDto>();
		private static readonly IReadOnlyDictionary<string, CellularGatewayStatusDto> emptyCellularGatewayStatuses = new Dictionary<string, CellularGatewayStatusDto>();
		private static readonly IReadOnlyDictionary<string, OrganizationDeviceUplinkDto> emptyUplinks = new Dictionary<string, OrganizationDeviceUplinkDto>();
		private static readonly IReadOnlyList<UplinkLossAndLatencyDto> emptyUplinkLossAndLatency = new List<UplinkLossAndLatencyDto>();
		private static readonly IReadOnlyDictionary<string, List<MerakiSwitchPort>> emptySwitchPorts = new Dictionary<string, List<MerakiSwitchPort>>();
		private static readonly IReadOnlyList<TunnelStatusDto> emptyTunnels = new List<TunnelStatusDto>();
		private static readonly IReadOnlyDictionary<string, TunnelStatsDto> emptyTunnelStatistics = new Dictionary<string, TunnelStatsDto>();
		/// <summary>
		/// Upper bound on concurrent per-network bandwidth queries.
		/// </summary>
		private const int maxTasks = 16;

		private readonly IMerakiApi api;
		/// <summary>
		/// Holds UplinkSettingsDto entries keyed by network id, each expiring cacheExpiration after
		/// it was added.
		/// </summary>
		private readonly MemoryCache bandwidthCache;
		private readonly TimeSpan cacheExpiration;
		private readonly string organizationId;
	}
}

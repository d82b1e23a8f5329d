/*
 * Builds the driver's access point list from the API and caches it between refreshes. A query
 * fetches the device list and filters it. Then it fetches per-device details alongside connected
 * wireless clients and per-device channel utilization. ModelFactory merges these into access
 * points, which feed the shared traffic state before being logged and returned.
 * GetAccessPointsAsync loads the cache only when it is empty, while RefreshAsync always replaces
 * it. Both hold the same single-slot semaphore, so queries never overlap.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using log4net;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.v1
{
	public sealed class AerohiveWiFiDriver : IWiFiDriver
	{
		private readonly IAerohiveApi api;
		private readonly bool includeSimulatedData;
		private readonly ILog log;
		/// <summary>
		/// Single-slot semaphore shared by GetAccessPointsAsync and RefreshAsync so only one caller
		/// reads or rebuilds the cached model at a time.
		/// </summary>
		private readonly SemaphoreSlim refreshSemaphore;
		private readonly AerohiveTrafficState trafficState;

		/// <summary>
		/// Cached result of the last query; null until the first successful load.
		/// </summary>
		private List<Models.AerohiveAccessPoint> model;

		public AerohiveWiFiDriver(IAerohiveApi api, ILog log, bool includeSimulatedData)
		{
			if (api == null)
				throw new ArgumentNullException(nameof(api));
			if (log == null)
				throw new ArgumentNullException(nameof(log));

			this.api = api;
			this.includeSimulatedData = includeSimulatedData;
			this.log = log;

			trafficState = new AerohiveTrafficState(TimeSpan.FromDays(1));
			refreshSemaphore = new SemaphoreSlim(1, 1);
		}

		public async Task<IEnumerable<IAccessPoint>> GetAccessPointsAsync(CancellationToken cancellationToken)
		{
			// Wait to acquire a lock before getting accessing the access pointe list
			await refreshSemaphore.WaitAsync(cancellationToken);

			try
			{
				// Lazy load on first use; later calls return the same list until RefreshAsync
				// replaces it.
				if (model == null)
					model = (await QueryModelAsync(cancellationToken)).ToList();

				return model;
			}
			finally
			{
				// Released in finally so a failed or cancelled query does not leave the semaphore
				// held; if WaitAsync itself is cancelled, the try is never entered and nothing is
				// released.
				refreshSemaphore.Release();
			}
		}

		public async Task RefreshAsync(CancellationToken cancellationToken)
		{
			// Wait to acquire a lock before refreshing the access pointe list
			await refreshSemaphore.WaitAsync(cancellationToken);
			
			try
			{
				model = (await QueryModelAsync(cancellationToken)).ToList();
			}
			finally
			{
				refreshSemaphore.Release();
			}
		}
		
		private async Task<List<Models.AerohiveAccessPoint>> QueryModelAsync(CancellationToken cancellationToken)
		{
			log.Debug("Querying access points, channels and clients.");

			var devices = await QueryDeviceListAsync(cancellationToken);
			var deviceIds = devices.Select(device => device.DeviceId).ToList();

			// With no devices, nothing further is queried and an empty list is returned and
			// cached, skipping the traffic state update.
			if (deviceIds.Count == 0)
				return new List<Models.AerohiveAccessPoint>();

			// Details and channels are started together so both run concurrently before their
			// results are combined.
			var deviceDetailsTask = QueryDeviceDetailsAsync(deviceIds, cancellationToken);
			var channelsTask = QueryChannelsAsync(deviceIds, cancellationToken);

			await Task.WhenAll(deviceDetailsTask, channelsTask);

			var deviceDetails = await deviceDetailsTask;
			var deviceChannels = await channelsTask;
			var accessPoints = ModelFactory.ToAccessPoints(devices, deviceDetails);
			
			ModelFactory.ToModel(accessPoints, deviceChannels);
			
			log.Debug("Queried list of access points, channels and clients.");

			// Every access point's traffic is recorded before Clean runs on the traffic state.
			foreach (var accessPoint in accessPoints)
			{
				trafficState.SetTraffic(accessPoint);
			}

			trafficState.Clean();

			log.Write(accessPoints);

			return accessPoints;
		}

		private async Task<Dictionary<long, IList<IChannel>>> QueryChannelsAsync(IList<long> deviceIds, CancellationToken cancellationToken)
		{
			if(deviceIds.Count == 0)
				return new Dictionary<long, IList<IChannel>>();

			log.Debug("Querying client list.");

			var clients = await api.QueryClientsAsync(cancellationToken);
			// Only clients that are connected and wireless are kept, and only these get a detail
			// query.
			var clientList = clients.Where(client => client.Connected && client.ConnectionType == Api.v1.Dto.Clients.ConnectionType.Wireless).ToList();
			log.DebugFormat("Found {0} clients.", clientList.Count);

			log.Debug("Querying client details");

			var tasks = new List<Task<Api.v1.Dto.Clients.ClientDetailsResponse>>();
			foreach (var client in clientList)
			{
				var task = api.QueryClientAsync(client.ClientId, cancellationToken);
				tasks.Add(task);
			}

			// Query device channel utilization
			var deviceMetricsTask = QueryChannelUtilizationAsync(deviceIds, cancellationToken);

			// Task.WhenAll keeps input order, so clientDetails[i] belongs to clientList[i] when
			// ModelFactory pairs them.
			var clientDetails = await Task.WhenAll(tasks);
			var deviceMetrics = await deviceMetricsTask;

			log.Debug("Retrieved client details.");

			var deviceChannels = ModelFactory.ToChannelMapping(clientList, clientDetails, deviceMetrics);
			return deviceChannels;
		}

        private async Task<IDictionary<long, Dictionary<RadioBand, int>>> QueryChannelUtilizationAsync(IList<long> deviceIds, CancellationToken cancellationToken)
        {
			var deviceUtilization = new Dictionary<long, Dictionary<RadioBand, int>>();

			if (deviceIds.Count == 0)
				return deviceUtilization;

			log.Debug("Querying device metrics.");

			var tasks = deviceIds.Select(deviceId => api.QueryDeviceMetricsAsync(deviceId, Api.v1.Dto.Metrics.MetricType.ChannelUtilization, cancellationToken)).ToList();

			try
			{
				await Task.WhenAll(tasks);
				
				log.Debug("Queried device metrics.");
			}
			catch (Exception e)
			{
				// A partial failure is tolerated and handled per device below; only when every
				// metric task faulted is an empty map returned. For example, with three devices
				// and one failure, two devices get entries.
				if (tasks.Count(response => response.Exception != null) == tasks.Count)
				{
					log.Warn("Unable to retrieve device metrics.", e);
					return deviceUtilization;
				}
			}

			for (var i = 0; i < deviceIds.Count; i++)
			{
				var deviceId = deviceIds[i];
				var response = tasks[i];

				if (response.Exception != null)
				{
					log.DebugFormat("Could not retrieve metric for device {0}:{1}", deviceId, tasks[i].Exception);
					continue;
				}

				// The task has already completed, so awaiting just yields its result.
				var metrics = await response;

				if (metrics?.ChannelUtilization?.Interfaces == null)
					continue;

				
				// Interfaces are grouped by radio band, keeping the highest total per band. For
				// example, two interfaces on one band with totals 30 and 45 give 45 for that band.
				var radioChannels = metrics.ChannelUtilization
					.Interfaces
					.Values
					.Where(radio => radio != null)
					.GroupBy(radio => radio.Radio)
					.ToDictionary(grouping => grouping.Key, grouping => grouping.Max(radio => radio.Total));
				
				deviceUtilization.Add(deviceId, radioChannels);
			}

			return deviceUtilization;
		}

		private async Task<IList<Api.v1.Dto.Devices.DeviceDetailsResponse>> QueryDeviceDetailsAsync(IList<long> deviceIds, CancellationToken cancellationToken)
		{
			log.Debug("Querying access point details.");

			var deviceDetailTasks = deviceIds
				.Select(deviceId => api.QueryDeviceAsync(deviceId, cancellationToken))
				.ToList();
			
			var devices = await Task.WhenAll(deviceDetailTasks);
			log.Debug("Queried access point details.");

			return devices;
		}

		private async Task<IList<Api.v1.Dto.Devices.ListDevicesResponse>> QueryDeviceListAsync(CancellationToken cancellationToken)
		{
			log.Debug("Querying access point list.");
			var getDevicesTask = await api.QueryDevicesAsync(cancellationToken);
			// When includeSimulatedData is false, only devices whose SimType is Real are kept;
			// when true, all devices pass.
			var deviceList = getDevicesTask
				.Where(device => includeSimulatedData || device.SimType == Api.v1.Dto.Devices.SimType.Real)
				.ToList();

			log.DebugFormat("Queried access point list. Found {0} access points: ", deviceList.Count);

			var deviceIds = RemoveInvalidDevices(deviceList);

			log.DebugFormat("Cleaned access point list. Remaining {0} valid access points: ", deviceIds.Count);

			return deviceIds;
		}

		private IList<Api.v1.Dto.Devices.ListDevicesResponse> RemoveInvalidDevices(List<Api.v1.Dto.Devices.ListDevicesResponse> deviceList)
		{
			// Devices still in the New management status, or whose MAC address equals the fixed
			// address parsed here, are dropped before any per-device query is made.
			var validDevices = deviceList
				.Where(device => device.MgmtStatus != Api.v1.Dto.Clients.ManagementStatus.New && !device.MacAddress.Equals(System.Net.NetworkInformation.PhysicalAddress.Parse("000000000000")))
				.ToList();

			return validDevices;

		}
	}
}
#pragma warning restore 1591

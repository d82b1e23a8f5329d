using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Clients;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Devices;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Metrics;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api;

/// <summary>
/// Contract for querying wireless clients, devices and device metrics. Every member is asynchronous
/// and takes a cancellation token with no default value, so callers must pass one explicitly, using
/// CancellationToken.None when no cancellation applies. The list queries return a sequence of
/// response objects rather than a single response, so one call can yield several of them, and
/// callers must handle all of them, including an empty sequence. Single-item queries and the
/// metrics query take the item's long id.
/// </summary>
public interface IAerohiveApi
{
	/// <summary>
	/// The Open API - Get Client API is used for getting client details for a specified MAC.
	/// </summary>
	/// <param name="id">Unique MAC address.</param>
	/// <param name="cancellationToken">A cancellation token to cancel the async operation.</param>
	Task<ClientDetailsResponse> QueryClientAsync(long id, CancellationToken cancellationToken);

	/// <summary>
	/// The Open API - Get Client List API is used for listing client details based on a filter condition.
	/// </summary>
	/// <param name="cancellationToken">A cancellation token to cancel the async operation.</param>
	Task<IEnumerable<ListClientsResponse>> QueryClientsAsync(CancellationToken cancellationToken);

	/// <summary>
	/// The Open API - Get Metrics API is used for fetching device / client metrics.
	/// </summary>
	/// <param name="id">Unique MAC address.</param>
	/// <param name="metricType">This is the type of object that can be considered for metrics utilization detail.
	/// Values: WLAN, ETHERNET</param>
	/// <param name="cancellationToken">A cancellation token to cancel the async operation.</param>
	Task<DeviceMetricsResponse> QueryDeviceMetricsAsync(long id, MetricType metricType, CancellationToken cancellationToken);

	/// <summary>
	/// The Open API - Get Device API is used for getting device details for a specified MAC.
	/// </summary>
	/// <param name="id">Unique MAC address.</param>
	/// <param name="cancellationToken">A cancellation token to cancel the async operation.</param>
	Task<DeviceDetailsResponse> QueryDeviceAsync(long id, CancellationToken cancellationToken);

	/// <summary>
	/// The Open API - Get Device List API is used for listing device details based on a filter condition.
	/// </summary>
	/// <param name="cancellationToken">A cancellation token to cancel the async operation.</param>
	Task<IEnumerable<ListDevicesResponse>> QueryDevicesAsync(CancellationToken cancellationToken);
}

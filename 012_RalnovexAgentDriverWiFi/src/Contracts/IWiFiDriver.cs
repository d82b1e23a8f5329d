/*
 * Vendor-neutral driver contract with two cancellable async operations: a refresh, and a query
 * that lists access points.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
	public interface IWiFiDriver
	{
		Task<IEnumerable<IAccessPoint>> GetAccessPointsAsync(CancellationToken cancellationToken);
		Task RefreshAsync(CancellationToken cancellationToken);
	}
}

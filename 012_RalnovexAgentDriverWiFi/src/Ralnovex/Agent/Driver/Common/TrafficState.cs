using System;
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.Common;

/// <summary>
/// The traffic of access points across polls. A client's traffic, as a driver reads it, is either
/// its running total (Total) or what it moved since the last poll (Delta); either way the client is
/// given its running total, and the access point the running total of what its clients moved while
/// they were seen, so that it only grows and the WiFi module can take deltas of it. A client or
/// access point not seen for the expiry is forgotten by Clean.
/// </summary>
public class TrafficState<TDevice, TDeviceKey, TClient, TClientKey>
	where TDevice : AccessPoint
	where TClient : Client
{
	private readonly ClientTrafficType clientTrafficType;
	private readonly TimeSpan expiry;
	private readonly Func<TClient, TClientKey> clientKeySelector;
	private readonly Func<TDevice, TDeviceKey> deviceKeySelector;
	private readonly Dictionary<TClientKey, (Traffic Total, DateTime Seen)> clients = new Dictionary<TClientKey, (Traffic, DateTime)>();
	private readonly Dictionary<TDeviceKey, (Traffic Total, DateTime Seen)> devices = new Dictionary<TDeviceKey, (Traffic, DateTime)>();

	public TrafficState(ClientTrafficType clientTrafficType, TimeSpan expiry, Func<TClient, TClientKey> clientKeySelector, Func<TDevice, TDeviceKey> deviceKeySelector)
	{
		this.clientTrafficType = clientTrafficType;
		this.expiry = expiry;
		this.clientKeySelector = clientKeySelector ?? throw new ArgumentNullException(nameof(clientKeySelector));
		this.deviceKeySelector = deviceKeySelector ?? throw new ArgumentNullException(nameof(deviceKeySelector));
	}

	/// <summary>
	/// Sets the running totals of the access point's clients and of the access point. A client seen
	/// for the first time with a running total adds nothing to its access point: what it moved
	/// before is not known to have gone through it.
	/// </summary>
	public void SetTraffic(TDevice device)
	{
		var now = DateTime.UtcNow;
		var deviceKey = deviceKeySelector(device);
		var deviceTotal = devices.TryGetValue(deviceKey, out var known) ? known.Total : Traffic.None;
		foreach (var client in (device.Channels ?? Enumerable.Empty<IChannel>()).SelectMany(channel => channel.Clients ?? Enumerable.Empty<IClient>()).OfType<TClient>())
		{
			var clientKey = clientKeySelector(client);
			var seen = clients.TryGetValue(clientKey, out var last);
			Traffic total;
			Traffic moved;
			if (clientTrafficType == ClientTrafficType.Delta)
			{
				moved = client.Traffic;
				total = (seen ? last.Total : Traffic.None) + moved;
			}
			else
			{
				total = client.Traffic;
				// A total lower than the last one means the counter started again.
				moved = !seen ? Traffic.None : total.Received < last.Total.Received || total.Sent < last.Total.Sent ? total : total - last.Total;
			}

			clients[clientKey] = (total, now);
			client.Traffic = total;
			deviceTotal += moved;
		}

		devices[deviceKey] = (deviceTotal, now);
		device.Traffic = deviceTotal;
	}

	/// <summary>
	/// Forgets the clients and access points not seen for the expiry.
	/// </summary>
	public void Clean()
	{
		var oldest = DateTime.UtcNow - expiry;
		foreach (var key in clients.Where(entry => entry.Value.Seen < oldest).Select(entry => entry.Key).ToList())
		{
			clients.Remove(key);
		}

		foreach (var key in devices.Where(entry => entry.Value.Seen < oldest).Select(entry => entry.Key).ToList())
		{
			devices.Remove(key);
		}
	}
}

/*
 * Polls a FortiManager and its FortiGate edge devices and turns the results into samples for
 * uplink, tunnel, tunnel-performance and controller device-status watches. A poll logs in through
 * the shared authenticator and fetches one device-status map. It then raises controller samples
 * and hands every edge device to a task limiter, which polls its uplinks, tunnels and tunnel
 * performance in that order. Two concurrent caches keep the last counters per device and watch, so
 * byte deltas and utilization can be worked out between polls. Error paths raise coloured blip
 * samples for the affected watches and drop their cache entries, so the next good poll starts with
 * no previous data.
 */
using Ralnovex.Driver.Fortinet.Api;
using Ralnovex.Driver.Fortinet.Api.Dto;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;
using Ralnovex.Driver.Tasks;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Fortinet.SdWan
{
    internal sealed class Poller : Samples.Poller<FortiManager>
    {
        /// <summary>
        /// Compared without regard to case, both for a VPN member's link and for a health-check
        /// status.
        /// </summary>
        private const string linkUp = "up";
        /// <summary>
        /// Packet loss percentage reported for a health-check link whose status is not up.
        /// </summary>
        private const int maxPacketLoss = 100;

        public static readonly TimeSpan PollInterval = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Gives the login and logout calls and every device query; the authenticator shares this
        /// instance.
        /// </summary>
        private readonly IFortinetApi api;
        /// <summary>
        /// Timestamps cached entries, which sets the elapsed time used for utilization; the default
        /// is DateTime.UtcNow.
        /// </summary>
        private readonly Func<DateTime> clock;
        /// <summary>
        /// Passed to TaskLimiter with the device list on each poll; must be at least 1.
        /// </summary>
        private readonly int concurrency;
        /// <summary>
        /// Last interface counters per device and uplink watch, each with the time it was stored.
        /// Uplink utilization, byte and error deltas come from these. It is concurrent because
        /// device polls sharing it run through the task limiter.
        /// </summary>
        private readonly ConcurrentDictionary<CacheKey, SystemInterfacesStatus> lastDeviceStatuses;
        /// <summary>
        /// Last VPN member counters, keyed per device, tunnel watch and tunnel name, from which
        /// tunnel byte deltas are aggregated.
        /// </summary>
        private readonly ConcurrentDictionary<CacheKey, VirtualWanMemberStatus> lastVirtualWanMemberStatuses;
        private readonly Authenticator authenticator;

        public Poller(
            IFortinetApi api,
            string name,
            int maxTasks,
            BlockingCollection<PollItem<FortiManager>> queue,
            int concurrency = 20,
            Func<DateTime> clock = null)
            : base(name, maxTasks, queue)
        {
            // Zero or a negative value is rejected here, before any field is set.
            if (concurrency < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(concurrency), "Must be > 0");
            }

            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.clock = clock ?? (() => DateTime.UtcNow);
            this.concurrency = concurrency;

            lastDeviceStatuses = new ConcurrentDictionary<CacheKey, SystemInterfacesStatus>();
            lastVirtualWanMemberStatuses = new ConcurrentDictionary<CacheKey, VirtualWanMemberStatus>();
            // Built over the same api instance, so logins and the later queries use one client.
            authenticator = new Authenticator(api);
        }

        protected override async Task OnPollAsync(PollItem<FortiManager> item, CancellationToken cancellationToken)
        {
            // Stays null unless login and the device list both succeed, and that gates the
            // per-device phase below.
            Dictionary<string, bool> deviceStatuses = null;
            FortiManager manager = item.Target;

            try
            {
                // A manager with no uplink or tunnel watch under its children is skipped with no
                // samples and no login.
                bool hasUplinkWatches = manager.Children.Watches.Any(WatchType.Uplink);
                bool hasTunnelWatches = manager.Children.Watches.Any(WatchType.Tunnel);
                if (!hasUplinkWatches && !hasTunnelWatches)
                {
                    log.DebugFormat("Skipping polling: '{0}' as there are no tunnel or uplink watches", manager.Name);
                    return;
                }

                // A false result is not an exception: it marks the controller down and raises
                // error samples for every edge device, without reaching the device list.
                bool success = await authenticator.LoginAsync(cancellationToken);
                if (!success)
                {
                    OnControllerDown(item.Target, item.SampleDate);
                    log.DebugFormat("Not authenticated: '{0}', producing error samples", manager.Name);
                    OnPollError(item);

                    return;
                }

                // Controller-up samples come only after the device list is fetched, so a failed
                // listing falls into the catch and reports the controller as down.
                deviceStatuses = await GetDeviceStatusesAsync(cancellationToken);
                OnControllerUp(item.Target, item.SampleDate);
            }
            catch (Exception e)
            {
                // Any failure in login or listing marks the controller down, raises error samples
                // for all edge devices, then rethrows to the base poller.
                OnControllerDown(item.Target, item.SampleDate);
                log.Debug($"Error polling", e);
                OnPollError(item);
                throw;
            }

            if (deviceStatuses != null)
            {
                // A failure here raises error samples for every device but sends no
                // controller-down samples, because the controller already answered.
                try
                {
                    await PollDevicesAsync(item, deviceStatuses, cancellationToken);
                }
                catch (Exception e)
                {
                    log.Debug($"Error polling", e);
                    OnPollError(item);
                    throw;
                }
            }
        }

        protected override async Task OnPollerStartedAsync(CancellationToken cancellationToken)
        {
            // The login result is ignored here; each poll logs in again and checks the result
            // itself.
            await authenticator.LoginAsync(cancellationToken);
        }

        protected override async Task OnPollerStoppedAsync()
        {
            await authenticator.LogoutAsync();
        }

        /// <summary>
        /// A missed poll only raises error samples; controller status samples are left unchanged.
        /// </summary>
        protected override Task OnPollMissedAsync(PollItem<FortiManager> item, CancellationToken cancellationToken)
        {
            OnPollError(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// A timeout is treated like a missed poll: error samples for all edge devices and nothing
        /// for the controller.
        /// </summary>
        protected override Task OnPollTimeoutAsync(PollItem<FortiManager> item, CancellationToken cancellationToken)
        {
            OnPollError(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stamps a VPN member with the clock, not the poll's sample date.
        /// </summary>
        private VirtualWanMemberStatus CreateVirtualWanMemberStatus(VirtualWanMember virtualWanMember)
        {
            return new VirtualWanMemberStatus
            {
                DateCollected = clock(),
                DataMember = virtualWanMember
            };
        }

        /// <summary>
        /// Both branches give a value equal to the host's name, which is the name sent to the API
        /// and looked up in the device-status map.
        /// </summary>
        private static string DeviceQueryName(FortinetEdgeDevice device)
        {
            return device.Name != device.Host.Name ? device.Host.Name : device.Name;
        }

        private async Task<Dictionary<string, bool>> GetDeviceStatusesAsync(CancellationToken cancellationToken)
        {
            try
            {
                var devices = await api.GetDevicesAsync(cancellationToken);
                return ModelMapper.MapDeviceStatuses(devices);
            }
            catch (HttpRequestException e)
            {
                log.WarnFormat("Error polling device statuses:\n {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// A null member or null link counts as down; otherwise "up" matches in any letter case.
        /// </summary>
        private static bool IsUp(VirtualWanMember virtualWanMember)
        {
            return virtualWanMember?.Link?.Equals(linkUp, StringComparison.OrdinalIgnoreCase) ?? false;
        }

        /// <summary>
        /// A device status sample for each of the manager's own status watches: up when it was
        /// logged in to and listed its devices.
        /// </summary>
        private void OnControllerUp(FortiManager manager, DateTime sampleDate)
        {
            OnSamplesCollected(manager.Watches.OfType(WatchType.DeviceStatus)
                .Select(watch => SampleBuilder.ForDeviceStatus(sampleDate, watch.Id).WhenDeviceIsUp().Create()).ToList<Sample>());
        }

        /// <summary>
        /// Counterpart of OnControllerUp: each device-status watch of the manager is reported
        /// operationally down.
        /// </summary>
        private void OnControllerDown(FortiManager manager, DateTime sampleDate)
        {
            OnSamplesCollected(manager.Watches.OfType(WatchType.DeviceStatus)
                .Select(watch => SampleBuilder.ForDeviceStatus(sampleDate, watch.Id).WhenOperationallyDown().Create()).ToList<Sample>());
        }

        /// <summary>
        /// Orange uplink blips and maroon-red tunnel blips for every edge device; both per-device
        /// paths also clear that device's cache entries.
        /// </summary>
        private void OnPollError(PollItem<FortiManager> item)
        {
            OnPollUplinksError(item, UplinkBlipColor.Orange);
            OnPollTunnelsError(item, TunnelBlipColor.MaroonRed);
        }

        private void OnPollTunnelsDeviceDown(FortinetEdgeDevice device, PollItem<FortiManager> item)
        {
            OnPollTunnelsError(device, item, TunnelBlipColor.MaroonRed, $"tunnel device down");
        }

        private void OnPollTunnelsDeviceGone(FortinetEdgeDevice device, PollItem<FortiManager> item)
        {
            OnPollTunnelsError(device, item, TunnelBlipColor.Orange, "tunnel device gone");
        }

        private void OnPollTunnelsError(PollItem<FortiManager> item, TunnelBlipColor color)
        {
            // ToList takes a snapshot of the children before the loop raises samples.
            foreach (FortinetEdgeDevice device in item.Target.Children.OfType<FortinetEdgeDevice>().ToList())
            {
                OnPollTunnelsError(device, item, color, "tunnel poll error");
            }
        }

        private void OnPollTunnelsError(FortinetEdgeDevice device, PollItem<FortiManager> item, TunnelBlipColor color, string description)
        {
            // Only tunnel watches are used; tunnel-performance watches get no error samples on
            // this path.
            List<Watch> watches = device.Watches.OfType(WatchType.Tunnel).ToList();
            List<Sample> samples = watches.Select(watch => SampleBuilder
                .ForTunnel(item.SampleDate, watch.Id)
                .Graph.BlipColor(color)
                .Create()).OfType<Sample>().ToList();

            OnSamplesCollected(item, device, samples, description);

            // Clearing the cache makes the next good poll find no previous counters, so that watch
            // gets a maroon blip before byte samples resume.
            RemoveVirtualWanMemberCacheItems(device, watches);
        }

        private void OnPollUplinksDeviceDown(FortinetEdgeDevice device, PollItem<FortiManager> item)
        {
            OnPollUplinksError(device, item, UplinkBlipColor.MaroonRed, $"uplink poll device down");
        }

        private void OnPollUplinksDeviceGone(FortinetEdgeDevice device, PollItem<FortiManager> item)
        {
            OnPollUplinksError(device, item, UplinkBlipColor.LightOrange, "uplink device gone");
        }

        private void OnPollUplinksQueryError(FortinetEdgeDevice device, PollItem<FortiManager> item)
        {
            OnPollUplinksError(device, item, UplinkBlipColor.MaroonRed, $"uplink poll query error");
        }

        private void OnPollUplinksError(PollItem<FortiManager> item, UplinkBlipColor color)
        {
            foreach (FortinetEdgeDevice device in item.Target.Children.OfType<FortinetEdgeDevice>().ToList())
            {
                OnPollUplinksError(device, item, color, "uplink poll error");
            }
        }

        private void OnPollUplinksError(FortinetEdgeDevice device, PollItem<FortiManager> item, UplinkBlipColor color, string description)
        {
            // Each uplink watch of the device gets a blip in the given colour, whatever caused the
            // error.
            List<Watch> watches = device.Watches.OfType(WatchType.Uplink).ToList();
            List<Sample> samples = watches.Select(watch => SampleBuilder
                .ForUplink(item.SampleDate, watch.Id)
                .Graph.BlipColor(color)
                .Create()).OfType<Sample>().ToList();

            OnSamplesCollected(item, device, samples, description);

            // Dropping the cached counters makes the next good poll produce a no-previous-data
            // sample instead of a delta across the gap.
            RemoveDeviceStatusCacheItems(device, watches);
        }

        private void OnSamplesCollected(PollItem<FortiManager> item, FortinetEdgeDevice device, ICollection<Sample> samples, string description)
        {
            // The count is logged even when it is zero, which is the only output for an empty
            // list.
            log.DebugFormat(
                "[{0}] Producing {1} {2} {3} for '{4} ({5})'",
                item.Target.Name, samples.Count, description, samples.Count < 2 ? "sample" : "samples", device.Name, device.Id);

            // An empty list raises no event; a performance error passes an empty array and so
            // produces only log lines.
            if (samples.Count == 0)
            {
                return;
            }

            SamplesCollectedEventArgs e = new SamplesCollectedEventArgs();
            e.Samples.AddRange(samples);

            base.OnSamplesCollected(e);
        }

        private async Task PollDeviceAsync(
            PollItem<FortiManager> item,
            FortinetEdgeDevice device,
            Dictionary<string, bool> deviceStatuses,
            CancellationToken cancellationToken)
        {
            // Run one after another for each device; each step returns early on its own when the
            // device has no matching watches.
            await PollUplinksAsync(item, device, deviceStatuses, cancellationToken);
            await PollTunnelsAsync(item, device, deviceStatuses, cancellationToken);
            await PollTunnelPerformanceAsync(item, device, deviceStatuses, cancellationToken);
        }

        private Task PollDevicesAsync(PollItem<FortiManager> item, Dictionary<string, bool> deviceStatuses, CancellationToken cancellationToken)
        {
            // One task per edge device, with the same status map and sample date for all of them.
            return TaskLimiter.RunAsync(
                item.Target.Children.OfType<FortinetEdgeDevice>().ToList(),
                concurrency,
                (device, token) => PollDeviceAsync(item, device, deviceStatuses, token),
                cancellationToken);
        }

        private async Task PollTunnelPerformanceAsync(
            PollItem<FortiManager> item,
            FortinetEdgeDevice device,
            Dictionary<string, bool> deviceStatuses,
            CancellationToken cancellationToken)
        {
            string deviceName = DeviceQueryName(device);
            bool hasTunnelWatches = device.Watches.Any(WatchType.TunnelPerformance);
            // A missing or down device, or one with no tunnel-performance watch, is skipped
            // silently, unlike the uplink and tunnel paths, which raise blips.
            if (!hasTunnelWatches || !deviceStatuses.TryGetValue(deviceName, out bool isUp) || !isUp)
            {
                return;
            }

            try
            {
                var deviceWanHealthCheckResponse = await api.GetDeviceWanHealthCheckAsync(deviceName, item.Target.Vdom, null, 60, cancellationToken);
                var deviceWamHealthCheck = ModelMapper.Map(deviceWanHealthCheckResponse);

                // Health checks are grouped first by profile name, then by link name.
                var samples = ToTunnelPerformanceSamples(item, device, deviceWamHealthCheck);

                OnSamplesCollected(item, device, samples, "performance");
            }
            catch (Exception e)
            {
                // Caught failures are logged and not rethrown, so the device's other results still
                // stand.
                log.Warn($"Error collecting precision samples for: {deviceName}", e);
                OnSamplesCollected(item, device, new Sample[] { }, "performance error samples");
            }            
        }

        private async Task PollTunnelsAsync(
            PollItem<FortiManager> item,
            FortinetEdgeDevice device,
            Dictionary<string, bool> deviceStatuses,
            CancellationToken cancellationToken)
        {
            string deviceName = DeviceQueryName(device);
            if (!device.Watches.Any(watch => watch.Type == WatchType.Tunnel))
            {
                return;
            }

            // A device left out of the status map is "gone" (orange); a listed device that is not
            // up is "down" (maroon red).
            if (!deviceStatuses.TryGetValue(deviceName, out bool isUp))
            {
                OnPollTunnelsDeviceGone(device, item);
                return;
            }

            if (!isUp)
            {
                OnPollTunnelsDeviceDown(device, item);
                return;
            }

            (Dictionary<string, VirtualWanMember> virtualWanMembers, string serialNumber) =
                await TryGetVirtualWanMembersAsync(deviceName, item.Target.Vdom, cancellationToken);
            // Empty also covers a failed query, since TryGetVirtualWanMembersAsync returns an
            // empty map on any exception.
            if (!virtualWanMembers.Any())
            {
                OnPollTunnelsError(device, item, TunnelBlipColor.MaroonRed, "tunnel poll error");
                return;
            }

            // The serial from the response decides whether this device's watches get samples at
            // all.
            var samples = ToTunnelSamples(item, device, serialNumber, virtualWanMembers);
            OnSamplesCollected(item, device, samples, "tunnel");
        }

        private async Task PollUplinksAsync(
            PollItem<FortiManager> item,
            FortinetEdgeDevice device,
            Dictionary<string, bool> deviceStatuses,
            CancellationToken cancellationToken)
        {
            string deviceName = DeviceQueryName(device);
            if (!device.Watches.Any(WatchType.Uplink))
            {
                return;
            }

            // The uplink device-gone colour is light orange, while a device that is down gets
            // maroon red.
            if (!deviceStatuses.TryGetValue(deviceName, out bool isUp))
            {
                OnPollUplinksDeviceGone(device, item);
                return;
            }

            if (!isUp)
            {
                OnPollUplinksDeviceDown(device, item);
                return;
            }

            SystemInterfacesResponse statusResponse;
            CpuUtilizationResponse performance;

            try
            {
                // Both queries must succeed; a failure in either raises maroon-red blips and
                // clears the uplink cache.
                statusResponse = await api.GetSystemInterfacesAsync(deviceName, item.Target.Vdom, cancellationToken);
                performance = await api.GetCpuUtilizationAsync(deviceName, item.Target.Vdom, cancellationToken);
            }
            catch (Exception e)
            {
                log.Warn($"Error polling uplinks data: {deviceName}", e);
                OnPollUplinksQueryError(device, item);
                return;
            }

            try
            {
                CpuUtilization cpuUtilization = ModelMapper.Map(performance);
                IReadOnlyDictionary<string, SystemInterfaces> linkStatuses = ModelMapper.Map(statusResponse);
                // The serial is read from the first result's first data entry, but only when at
                // least one link was mapped.
                string serialNumber = linkStatuses.Any() ? statusResponse.Result[0].Data[0].Response.Serial : string.Empty;

                var samples = ToUplinkSamples(item, device, serialNumber, cpuUtilization, linkStatuses);
                OnSamplesCollected(item, device, samples, "uplink");
            }
            catch (Exception e)
            {
                // Mapping or building failures give orange blips, unlike the maroon red of a
                // failed query.
                log.Warn($"Error polling uplinks for device: {deviceName}", e);
                OnPollUplinksError(device, item, UplinkBlipColor.Orange, "uplnk poll error");
            }
        }

        private void RemoveDeviceStatusCacheItems(FortinetEdgeDevice device, IEnumerable<Watch> watches)
        {
            foreach (Watch watch in watches)
            {
                // Uplink entries use the two-part key of device and watch, the same key
                // ToUplinkSamples writes.
                var key = new CacheKey(device, watch);
                lastDeviceStatuses.TryRemove(key, out _);
            }
        }

        private void RemoveVirtualWanMemberCacheItems(FortinetEdgeDevice device, IEnumerable<Watch> watches)
        {
            foreach (Watch watch in watches)
            {
                var key = new CacheKey(device, watch);
                lastVirtualWanMemberStatuses.TryRemove(key, out _);
                // Tunnel names come from the comma-separated tag, split the same way as in
                // ToTunnelSamples, so the three-part keys written there are removed here.
                if (device.Tunnels.TryGetValue(watch.ApiId, out Tunnel tunnel) && tunnel != null)
                {
                    foreach (string tunnelName in tunnel.Tag.Split(','))
                    {
                        lastVirtualWanMemberStatuses.TryRemove(new CacheKey(device, watch, tunnelName), out _);
                    }
                }
            }
        }

        private async Task<(Dictionary<string, VirtualWanMember> virtualWanMembers, string serialNumber)> TryGetVirtualWanMembersAsync(
            string deviceName,
            string vdom,
            CancellationToken cancellationToken)
        {
            try
            {
                Api.Dto.VirtualWanMembersResponse response = await api.GetVirtualWanMembersAsync(deviceName, vdom, cancellationToken);
                Dictionary<string, VirtualWanMember> virtualWanMembers = ModelMapper.Map(response);

                // Same serial rule as for uplinks: it is taken from the first result only when the
                // map is not empty.
                string serialNumber = virtualWanMembers.Any() ? response.Result[0].Data[0].Response.Serial : string.Empty;

                return (virtualWanMembers, serialNumber);
            }
            catch (Exception e)
            {
                log.Warn($"Error getting virtual WAN members for device: {deviceName}", e);
                return (new Dictionary<string, VirtualWanMember>(), string.Empty);
            }
        }

        private static List<Sample> ToTunnelPerformanceSamples(
            PollItem<FortiManager> item,
            FortinetEdgeDevice device,
            Dictionary<string, Dictionary<string, DeviceHealthCheckData>> deviceWanHeathCheck)
        {
            var samples = new List<Sample>();
            foreach (Watch watch in device.Watches.Where(watch => watch.Type == WatchType.TunnelPerformance).ToArray())
            {
                // Watches whose API id yields no key, or whose profile or link is missing from the
                // response, produce no sample.
                var apiKey = watch.ToApiId<PerformanceTestApiKey>();
                if (apiKey != null &&
                    deviceWanHeathCheck.TryGetValue(apiKey.Profile, out var profileLinkValues) &&
                    profileLinkValues.TryGetValue(apiKey.Tunnel, out var linkValues))
                {
                    // This overwrites the mapped value in place. A link whose status is not "up"
                    // always reports 100% loss, whatever loss it returned.
                    linkValues.PacketLoss = linkValues.Status.Equals(linkUp, StringComparison.OrdinalIgnoreCase)
                        ? linkValues.PacketLoss
                        : maxPacketLoss;
                    var sample = SampleBuilder.ForPrecisionSample(item.SampleDate, watch.Id)
                        .WithJitter(linkValues.Jitter)
                        .WithLatency(linkValues.Latency, 0, 0)
                        .WithPacketLossPercentage(linkValues.PacketLoss)
                        .WhenSampleCollected().Create();
                    samples.Add(sample);
                }
            }

            return samples;
        }

        private List<Sample> ToTunnelSamples(
            PollItem<FortiManager> item,
            FortinetEdgeDevice device,
            string serialNumber,
            Dictionary<string, VirtualWanMember> virtualWanMembers)
        {
            var samples = new List<Sample>();
            // Each tunnel watch can cover several VPN members, named in the tunnel's
            // comma-separated tag, whose deltas are summed into one sample.
            foreach (Watch watch in device.Watches.Where(watch => watch.Type == WatchType.Tunnel).ToArray())
            {
                // Stays true unless at least one member had a cached entry with counters that did
                // not go down, which is needed for a byte sample.
                bool sampleCreated = true;

                device.Tunnels.TryGetValue(watch.ApiId, out Tunnel tunnel);
                List<string> tunnelNames = tunnel != null ? tunnel.Tag.Split(',').ToList() : new List<string>();
                // Starts as "was down, not up", so any member that was up last time clears
                // WasDown, and any member up now sets IsLinkUp.
                var aggregate = new VirtualWanMember
                {
                    WasDown = true,
                    IsLinkUp = false
                };

                // A serial that does not match gives no sample at all for the watch and leaves its
                // cache untouched.
                if (device.Host.Serial != serialNumber)
                {
                    continue;
                }
                else
                {
                    foreach (string tunnelName in tunnelNames)
                    {
                        var cacheKey = new CacheKey(device, watch, tunnelName);
                        // Names missing from the response add nothing, and their old cache entries
                        // are kept.
                        if (virtualWanMembers.TryGetValue(tunnelName, out VirtualWanMember virtualWanMember))
                        {
                            if (lastVirtualWanMemberStatuses.TryGetValue(cacheKey, out VirtualWanMemberStatus lastVirtualWanMemberStatus))
                            {
                                // Both counters must be at or above the cached ones. A drop is
                                // logged as a counter reset, and that member is left out of the
                                // aggregate for this poll.
                                if (virtualWanMember.RxBytes >= lastVirtualWanMemberStatus.DataMember.RxBytes &&
                                    virtualWanMember.TxBytes >= lastVirtualWanMemberStatus.DataMember.TxBytes)
                                {
                                    UpdateAggregate(aggregate, lastVirtualWanMemberStatus.DataMember, virtualWanMember);
                                    sampleCreated = false;
                                }
                                else
                                {
                                    log.InfoFormat("Resetting counters for device {0} ({1}) tunnel {2} Stored values: " +
                                                   "{3} RxBytes  {4} TxBytes, Current Values {5} RxBytes {6} TxBytes",
                                        device.Name,
                                        device.Id,
                                        tunnelName,
                                        lastVirtualWanMemberStatus.DataMember.RxBytes,
                                        lastVirtualWanMemberStatus.DataMember.TxBytes,
                                        virtualWanMember.RxBytes,
                                        virtualWanMember.TxBytes);
                                }

                                // The cache is refreshed whether or not the member was aggregated,
                                // so after a reset the next poll measures from the new counters.
                                lastVirtualWanMemberStatuses[cacheKey] = CreateVirtualWanMemberStatus(virtualWanMember);
                                continue;
                            }

                            // A first sighting only seeds the cache and adds nothing to the
                            // aggregate.
                            lastVirtualWanMemberStatuses[cacheKey] = CreateVirtualWanMemberStatus(virtualWanMember);
                        }
                    }

                    var builder = SampleBuilder.ForTunnel(item.SampleDate, watch.Id);
                    // Example: members A and B were both down last poll. If both are up now,
                    // WasDown and IsLinkUp are both true, so the maroon branch is taken. If one is
                    // still down, the result is the same as long as at least one is up. If both
                    // stay down, a light-orange byte sample is produced. If A was up and is now
                    // down, with B down, the result is also a light-orange byte sample.
                    LinkHealthSample sample = !sampleCreated && (!aggregate.WasDown || !aggregate.IsLinkUp)
                        ? builder.WithBytesInOut((ulong)aggregate.RxBytes, (ulong)aggregate.TxBytes)
                            .Graph.BlipColor(aggregate.IsLinkUp ? TunnelBlipColor.MintGreen : TunnelBlipColor.LightOrange).Create()
                        : builder.Graph.MaroonBlip(true).Create();

                    samples.Add(sample);
                }
            }

            return samples;
        }

        private List<Sample> ToUplinkSamples(
            PollItem<FortiManager> item,
            FortinetEdgeDevice device,
            string serialNumber,
            CpuUtilization cpuUtilization,
            IReadOnlyDictionary<string, SystemInterfaces> linkStatuses)
        {
            var watches = device.Watches.Where(watch => watch.Type == WatchType.Uplink).ToArray();
            var samples = new List<Sample>();

            foreach (Watch watch in watches)
            {
                // Same two-part key that the error paths remove.
                var key = new CacheKey(device, watch);

                // Samples are only collected from the primary HA device
                if (device.Host.Serial != serialNumber)
                {
                    continue;
                }

                // An interface missing from the response gets a maroon blip, and its cached
                // counters are dropped.
                if (!linkStatuses.TryGetValue(watch.ApiId, out SystemInterfaces systemInterfaces))
                {
                    LinkHealthSample builder = SampleBuilder
                        .ForUplink(item.SampleDate, watch.Id)
                        .Graph.MaroonBlip()
                        .Create();

                    samples.Add(builder);

                    // uplink no longer monitored, remove old cache. The uplink is likely removed from Fortinet
                    lastDeviceStatuses.TryRemove(key, out _);
                    continue;
                }

                Sample deviceSample;
                if (lastDeviceStatuses.TryGetValue(key, out SystemInterfacesStatus lastSystemInterfacesStatus))
                {
                    // Elapsed time is measured between stored clock readings. For example, an
                    // entry stored 180 seconds ago gives 180 s, which scales the byte delta
                    // against the watch's speed.
                    TimeSpan elapsed = clock() - lastSystemInterfacesStatus.DateCollected;
                    var sampleData = new SampleData<SystemInterfaces>(lastSystemInterfacesStatus.DataMember, systemInterfaces);

                    // A speed that is not set is passed as 0.
                    float utilizationIn = sampleData.Utilization(p => p.RxBytes, elapsed, watch.Speed.Down.GetValueOrDefault());
                    float utilizationOut = sampleData.Utilization(p => p.TxBytes, elapsed, watch.Speed.Up.GetValueOrDefault());
                    // Receive errors as parts per million of received packets between the two
                    // readings.
                    var errorIn = sampleData.PartsPerMillion(p => p.RxErrors, p => p.RxPackets);

                    bool wasLinkDown = !lastSystemInterfacesStatus.DataMember.Link;
                    bool isLinkUp = systemInterfaces.Link;

                    long rxBytesDelta = sampleData.Delta(p => p.RxBytes);
                    long txBytesDelta = sampleData.Delta(p => p.TxBytes);

                    // If RX or TX has rolled over
                    bool containsCounterReset = systemInterfaces.RxBytes < lastSystemInterfacesStatus.DataMember.RxBytes ||
                                                systemInterfaces.TxBytes < lastSystemInterfacesStatus.DataMember.TxBytes;

                    // A link that comes back up is tested before a counter reset, and both give a
                    // no-previous-data sample instead of deltas.
                    if (wasLinkDown && isLinkUp)
                    {
                        deviceSample = SampleBuilder.ForUplink(item.SampleDate, watch.Id).WithNoPreviousData().Create();
                    }
                    else if (containsCounterReset)
                    {
                        log.InfoFormat("Resetting counters for device {0} ({1}) uplink {2} Stored values: " +
                                                   "{3} RxBytes  {4} TxBytes, Current Values {5} RxBytes {6} TxBytes",
                                device.Name,
                                device.Id,
                                watch.ApiId,
                                lastSystemInterfacesStatus.DataMember.RxBytes,
                                lastSystemInterfacesStatus.DataMember.TxBytes,
                                systemInterfaces.RxBytes,
                                systemInterfaces.TxBytes);
                        deviceSample = SampleBuilder.ForUplink(item.SampleDate, watch.Id).WithNoPreviousData().Create();
                    }
                    else
                    {
                        var builder = SampleBuilder.ForUplink(item.SampleDate, watch.Id)
                            .WithBytesInOut((ulong)rxBytesDelta, (ulong)txBytesDelta)
                            .WithUtilizationInOut(utilizationIn, utilizationOut)
                            .WithCpuPercentage(cpuUtilization.Cpu)
                            .WithErrorsIn(errorIn);

                        // A full sample with no blip while the link is up; if the link is down,
                        // the same data gets a maroon blip.
                        deviceSample = isLinkUp ? builder.Graph.NoBlip().Create() : builder.Graph.MaroonBlip().Create();
                    }
                }
                else
                {
                    // First reading for this key, or the first after an error path cleared it.
                    deviceSample = SampleBuilder.ForUplink(item.SampleDate, watch.Id).WithNoPreviousData().Create();
                }

                // Saved on every branch that reaches here, so the next poll always measures
                // against this reading.
                var stored = new SystemInterfacesStatus
                {
                    DateCollected = clock(),
                    DataMember = systemInterfaces
                };

                lastDeviceStatuses[key] = stored;
                samples.Add(deviceSample);
            }

            return samples;
        }

        /// <summary>
        /// Adds one member's byte deltas to the running totals. IsLinkUp becomes true if any member
        /// is up now, and WasDown stays true only while every member was down last time.
        /// </summary>
        private static void UpdateAggregate(VirtualWanMember aggregate, VirtualWanMember lastValue, VirtualWanMember currentValue)
        {
            var sampleData = new SampleData<VirtualWanMember>(lastValue, currentValue);
            long rxBytesDelta = sampleData.Delta(p => p.RxBytes);
            long txBytesDelta = sampleData.Delta(p => p.TxBytes);

            aggregate.RxBytes += rxBytesDelta;
            aggregate.TxBytes += txBytesDelta;
            // Overwritten per member, so the aggregate keeps the link value of the last member
            // processed.
            aggregate.Link = currentValue.Link;
            aggregate.IsLinkUp = aggregate.IsLinkUp || Poller.IsUp(currentValue);
            aggregate.WasDown = aggregate.WasDown && !Poller.IsUp(lastValue);
        }
    }
}

/*
 * Polls SD-WAN edge devices through the controller API for each poll item and turns the results
 * into uplink, tunnel and performance-test samples, each set passed to OnSamplesCollected. The
 * device list, BFD sessions and bulk interface statistics are fetched at most once per sample date
 * and shared by concurrent polls through caches guarded by semaphores. The PollerState flags
 * decide which per-device API calls are made and which are skipped. Previous readings per device,
 * uplink and tunnel are kept so the next poll can work from deltas. Watches that got an error or
 * no-data sample are marked stale, so their next reading yields only a partial sample.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.CiscoCatalyst.Api;
using Ralnovex.Driver.CiscoCatalyst.Api.Dto;
using Ralnovex.Driver.CiscoCatalyst.SdWan.PollingCache;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan
{
    internal sealed class Poller : Samples.Poller<Device>
    {
        /// <summary>
        /// BFD session state counted as down; MapTunnelAggregate treats any other state as up.
        /// </summary>
        private const string linkDown = "down";
        private readonly ICiscoCatalystApi api;
        /// <summary>
        /// Each of these single-slot semaphores serializes the refresh of one shared cache, so
        /// concurrent polls for the same sample date make one API call and reuse its result.
        /// </summary>
        private readonly SemaphoreSlim bfdSessionLock;
        private readonly SemaphoreSlim deviceLock;
        private readonly SemaphoreSlim interfaceStatsLock;
        /// <summary>
        /// Last system status per device Id, with case-insensitive keys; it is the previous reading
        /// used for uptime and CPU deltas in ProduceUplinkSamples.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceSystemStatus> lastDeviceStats;
        /// <summary>
        /// Last interface statistics per uplink watch Id, used as the baseline for the next
        /// utilisation sample.
        /// </summary>
        private readonly ConcurrentDictionary<int, InterfaceStatistics> lastInterfaceStats;
        /// <summary>
        /// Last tunnel counters per CacheKey; this is a plain Dictionary, so every access is made
        /// under lock in ProduceTunnelsSamples.
        /// </summary>
        private readonly Dictionary<CacheKey, TunnelAggregate> lastSessionStatuses;
        /// <summary>
        /// Watch Ids whose last sample was an error or no-data sample; only the presence of a key
        /// matters, and removing it marks the next reading as partial.
        /// </summary>
        private readonly ConcurrentDictionary<int, bool> staleWatches;
        /// <summary>
        /// Set by LogAndUpdatePollerState before OnPollAsync reads any of its Exclude flags.
        /// </summary>
        private PollerState pollingState;
        private List<BFDSession> bfdSessionsCache;
        /// <summary>
        /// Sample date of the last BFD fetch; it starts at DateTime.MinValue, so the first call
        /// always fetches.
        /// </summary>
        private DateTime bfdSessionRefresh;
        private Dictionary<string, DeviceStatus> deviceStatusCache;
        private Dictionary<string, IInterfaceStatus> interfaceStatusCache;
        private DateTime deviceStatusRefresh;
        private DateTime interfaceStatsRefresh;
        private bool disposed;

        public Poller(string name, ICiscoCatalystApi api, int maxTasks, BlockingCollection<PollItem<Device>> queue)
            : base(name, maxTasks, queue)
        {
            // The api is also disposed in Dispose, so this poller takes ownership of it.
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            lastDeviceStats = new ConcurrentDictionary<string, DeviceSystemStatus>(StringComparer.OrdinalIgnoreCase);
            lastInterfaceStats = new ConcurrentDictionary<int, InterfaceStatistics>();
            lastSessionStatuses = new Dictionary<CacheKey, TunnelAggregate>();
            staleWatches = new ConcurrentDictionary<int, bool>();
            deviceLock = new SemaphoreSlim(1, 1);
            bfdSessionLock = new SemaphoreSlim(1, 1);
            interfaceStatsLock = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// The disposed flag makes a second call a no-op, so the semaphores and api are disposed
        /// only once.
        /// </summary>
        public override void Dispose()
        {
            if (disposed)
                return;
            base.Dispose();
            bfdSessionLock.Dispose();
            deviceLock.Dispose();
            api.Dispose();
            disposed = true;
        }

        protected override async Task OnPollAsync(PollItem<Device> item, CancellationToken cancellationToken)
        {
            // A device with no watches yields no samples at all, not even error samples.
            if (item.Target.Watches.Count == 0)
            {
                log.DebugFormat("No watches to poll for: '{0}'", item.Target.Name);
                return;
            }
            try
            {
                var vEdge = item.Target;
                // Must run before the pollingState flags are read further down.
                LogAndUpdatePollerState(item);
                var hasTunnels = vEdge.Watches.Any(x => x.Type == WatchType.Tunnel);
                var hasPerformancePrecision = vEdge.Watches.Any(x => x.Type == WatchType.PerformancePrecision);
                var hasUplinks = vEdge.Watches.Any(x => x.Type == WatchType.Uplink);
                // Authentication is attempted only while the api reports it is not authenticated.
                // On failure, auth-failure samples are produced and the watches are marked stale.
                if (!api.IsAuthenticated)
                {
                    var auth = await api.AuthenticateAsync(cancellationToken);
                    if (!auth)
                    {
                        log.WarnFormat("Error polling failed to authenticate: '{0}' Id: {1}.", item.Target.Name, item.Target.Id);
                        ProduceAuthFailureSamples(item);
                        return;
                    }
                }

                // Both tasks start before either is awaited, so they run concurrently. Without
                // tunnel watches, an empty list replaces the BFD call.
                var statuses = GetDeviceListAsync(item.SampleDate, cancellationToken);
                var sessions = hasTunnels ? GetBfdSessionsAsync(item.SampleDate, cancellationToken) : Task.FromResult(new List<BFDSession>());

                await Task.WhenAll(statuses, sessions);

                var deviceStatuses = statuses.Result;
                var bfdSessions = sessions.Result;

                // Devices are matched by Id against the SystemIp keys of the device list; a device
                // missing from that list returns with no samples.
                if (!deviceStatuses.TryGetValue(vEdge.Id, out var device))
                    return;

                // Reachability is compared to "reachable" ignoring case; any other value yields
                // unreachable samples.
                if (!device.Reachability.Equals("reachable", StringComparison.OrdinalIgnoreCase))
                {
                    ProduceUnreachableSamples(item);
                    return;
                }
                // With statistics excluded, CPU fields are null and uptime and last-updated come
                // from the device-list entry. Otherwise the per-device status is requested only
                // when uplinks are watched, and an empty status is used when they are not.
                var deviceStatusQuery = pollingState.ExcludePerDeviceStatisticsCall
                    ? Task.FromResult(new DeviceSystemStatus
                    {
                        CpuIdle = null,
                        CpuSystem = null,
                        CpuUser = null,
                        LastUpdated = device.LastUpdated,
                        UptimeDate = device.UptimeDate
                    })
                    : (hasUplinks ? api.GetDeviceStatus (vEdge.Id, cancellationToken) : Task.FromResult(new DeviceSystemStatus ()));
                // At most one interface source is real: the per-device call when uplinks are
                // watched and not excluded, or the bulk list below when excluded.
                var interfaceQuery = hasUplinks && !pollingState.ExcludePerDeviceInterfaceCall
                    ? api.GetInterfaceStats(vEdge.Id, cancellationToken)
                    : Task.FromResult<IDictionary<string, InterfaceStats>>(new Dictionary<string, InterfaceStats>());
                // Tunnel statistics are requested only when not excluded, tunnels are watched and
                // the device knows at least one tunnel.
                var tunnelStatistics = !pollingState.ExcludePerDeviceTunnelCall & hasTunnels && vEdge.Tunnels.Count > 0
                    ? api.GetTunnelStatistics(vEdge.Id, cancellationToken)
                    : Task.FromResult(new List<TunnelStatistics>());
                var appRouteStatistics = !pollingState.ExcludePerDeviceAppRouteCall & hasPerformancePrecision && vEdge.Tunnels.Count > 0
                    ? api.GetAppRouteStatistics(vEdge.Id, cancellationToken)
                    : Task.FromResult(new List<AppRouteStatistics>());
                // The bulk list comes from the shared cache and is fetched whenever per-device
                // interface calls are excluded, even if this device watches no uplinks.
                var bulkInterfaceStatisticsTask = pollingState.ExcludePerDeviceInterfaceCall
                    ? GetInterfaceStatsListAsync(item.SampleDate, cancellationToken)
                    : Task.FromResult(new Dictionary<string, IInterfaceStatus>());
                await Task.WhenAll(deviceStatusQuery, interfaceQuery, tunnelStatistics, appRouteStatistics, bulkInterfaceStatisticsTask);
                // Both sources are converted to InterfaceStatistics under their original keys,
                // which ProduceUplinkSamples looks up by uplink ApiId.
                var currentBulkUplinkStatistics = pollingState.ExcludePerDeviceInterfaceCall
                    ? bulkInterfaceStatisticsTask.Result.ToDictionary(kv => kv.Key, kv => InterfaceStatistics.FromIInterfaceStatus(kv.Value))
                    : interfaceQuery.Result.ToDictionary(kv => kv.Key, kv => InterfaceStatistics.FromInterfaceStats(kv.Value));

                // Uplink, tunnel and performance samples are delivered as three separate
                // OnSamplesCollected calls.
                ProduceUplinkSamples(item, deviceStatusQuery.Result, currentBulkUplinkStatistics);
                ProduceTunnelsSamples(item, bfdSessions, tunnelStatistics.Result);
                ProducePerformanceSamples(item, appRouteStatistics.Result);

            }
            catch (OperationCanceledException)
            {
                // Cancelled tasks are not an error
                throw;
            }
            catch (Exception e)
            {
                // Log a warning but keep going, this device is unreachable
                log.WarnFormat("Error polling: '{0}' Id: {1}. Error: '{2}'", item.Target.Name, item.Target.Id, e.Message);
                // Any other failure, including API errors, turns every uplink and tunnel watch
                // into an unreachable sample.
                ProduceUnreachableSamples(item);
            }
        }

        protected override async Task OnPollerStartedAsync(CancellationToken cancellationToken)
        {
            // The result is ignored; OnPollAsync authenticates again while the api is not
            // authenticated.
            await api.AuthenticateAsync(cancellationToken);
        }

        protected override async Task OnPollerStoppedAsync()
        {
            await api.LogoutAsync(CiscoCatalystApi.LogoutTimeout);
        }

        protected override Task OnPollMissedAsync(PollItem<Device> item, CancellationToken cancellationToken)
        {
            // A missed poll is reported like an unreachable device, which also marks its watches
            // stale.
            ProduceUnreachableSamples(item);
            return Task.CompletedTask;
        }

        protected override Task OnPollTimeoutAsync(PollItem<Device> item, CancellationToken cancellationToken)
        {
            // A timed-out poll is reported like an unreachable device, which also marks its
            // watches stale.
            ProduceUnreachableSamples(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Logs the configuration and stores it only when the item's state differs from the stored
        /// one by Equals, so each change is logged once.
        /// </summary>
        private void LogAndUpdatePollerState(PollItem<Device> item)
        {
            var state = (PollerState)item.State;
            if (!state.Equals(pollingState))
            {
                log.InfoFormat("Cpu Utilization Type: '{0}'\n" +
                               "Exclude Per device call for Statistics (Exclude CPU statistics collection): '{3}'\n" +
                               "Exclude Per device call for Interface (Exclude Uplink Load and Health collection): '{2}'\n" +
                               "Exclude Per device call for Tunnel (Exclude Tunnel Load and Health collection): '{4}'\n" +
                               "Exclude Per device call for App Route (Exclude Tunnel Perf test collection): '{1}'\n" +
                               "Polling Interval: '{5}'",
                               state.CpuUtilizationType.ToString(),
                               state.ExcludePerDeviceAppRouteCall,
                               state.ExcludePerDeviceInterfaceCall,
                               state.ExcludePerDeviceStatisticsCall,
                               state.ExcludePerDeviceTunnelCall,
                               item.Interval);
                pollingState = state;
            }
        }

        /// <summary>
        /// Refreshes the cache only when the stored date is earlier than sampleDate. For example,
        /// if three devices poll at sample time T, the first fetches and stores T, and the other
        /// two wait on the semaphore, then see T and return the same list.
        /// </summary>
        private async Task<List<BFDSession>> GetBfdSessionsAsync(DateTime sampleDate, CancellationToken cancellationToken)
        {
            await bfdSessionLock.WaitAsync(cancellationToken);
            try
            {
                if (bfdSessionRefresh < sampleDate)
                {
                    bfdSessionsCache = await api.GetBfdSessionsAsync(cancellationToken);
                    bfdSessionRefresh = sampleDate;
                }
                return bfdSessionsCache;
            }
            finally
            {
                // Release is in finally so a failed fetch does not leave the semaphore held; a
                // cancelled WaitAsync throws before the try and never takes it.
                bfdSessionLock.Release();
            }
        }

        private async Task<Dictionary<string, DeviceStatus>> GetDeviceListAsync(DateTime sampleDate, CancellationToken cancellationToken)
        {
            await deviceLock.WaitAsync(cancellationToken);
            try
            {
                if (deviceStatusRefresh < sampleDate)
                {
                    var devices = await api.GetDevicesAsync(cancellationToken);
                    // ToDictionary throws if two devices share a SystemIp; OnPollAsync catches
                    // that and produces unreachable samples.
                    deviceStatusCache = devices.ToDictionary(dev => dev.SystemIp, dev => dev);
                    deviceStatusRefresh = sampleDate;
                }
                return deviceStatusCache;
            }
            finally
            {
                deviceLock.Release();
            }
        }

        private async Task<Dictionary<string, IInterfaceStatus>> GetInterfaceStatsListAsync(DateTime sampleDate, CancellationToken cancellationToken)
        {
            await interfaceStatsLock.WaitAsync(cancellationToken);
            try
            {
                if (interfaceStatsRefresh < sampleDate)
                {
                    // Both interface lists are requested concurrently and merged by
                    // VDeviceDataKey; duplicate keys across them make ToDictionary throw.
                    var vEdgeInterfacesTask = api.GetVEdgeInterfacesAsync(cancellationToken);
                    var cEdgeInterfacesTask = api.GetCEdgeInterfacesAsync(cancellationToken);
                    await Task.WhenAll(vEdgeInterfacesTask, cEdgeInterfacesTask);
                    var vEdgeInterfaceStatistics = vEdgeInterfacesTask.Result;
                    var cEdgeInterfaceStatistics = cEdgeInterfacesTask.Result;
                    interfaceStatusCache = vEdgeInterfaceStatistics.Concat(cEdgeInterfaceStatistics)
                                                                   .ToDictionary(interfaceStatus => interfaceStatus.VDeviceDataKey, interfaceStatus => interfaceStatus);
                    interfaceStatsRefresh = sampleDate;
                }
                return interfaceStatusCache;
            }
            finally
            {
                interfaceStatsLock.Release();
            }
        }

        private static IEnumerable<Watch> GetWatches(PollItem<Device> item)
        {
            // Error samples cover only the uplink and tunnel watch types passed here.
            return item.Target.Watches.OfType(WatchType.Uplink, WatchType.Tunnel);
        }

        private void ProduceUplinkSamples(PollItem<Device> item,
                                          DeviceSystemStatus currentDeviceStatus,
                                          IReadOnlyDictionary<string, InterfaceStatistics> currentInterfaceStats)
        {
            var samples = new List<Sample>();
            var device = item.Target;
            // The previous status is read and then replaced by the current one before any sample
            // is built.
            lastDeviceStats.TryGetValue(device.Id, out var previousDeviceStatus);
            lastDeviceStats[device.Id] = currentDeviceStatus;
            // When missing previous/current uptimeDate data, use an old/lastly mapped value
            if (previousDeviceStatus != null && SampleMapper.IsFalseReset(previousDeviceStatus.UptimeDate, currentDeviceStatus.UptimeDate))
                currentDeviceStatus.UptimeDate = previousDeviceStatus.UptimeDate;
            // Every uplink watch gets exactly one sample: a no-data blip or a health sample.
            var uplinks = device.Watches.Where(watch => watch.Type == WatchType.Uplink).ToList();
            foreach (var uplink in uplinks)
            {
                // With no statistics for this uplink, a maroon blip is sent, the watch is marked
                // stale and the stored baseline is left unchanged.
                if (!currentInterfaceStats.TryGetValue(uplink.ApiId, out var currentStats))
                {
                    // No data for this uplink
                    log.DebugFormat("There is no data for {0}", uplink.ApiId);
                    var sample = SampleBuilder.ForUplink(item.SampleDate, uplink.Id).Graph.MaroonBlip().Create();
                    samples.Add(sample);
                    staleWatches[uplink.Id] = true;
                    continue;
                }
                lastInterfaceStats.TryGetValue(uplink.Id, out var lastStats);
                // TryRemove both clears the stale mark and reports whether this reading follows a
                // gap.
                var refreshed = staleWatches.TryRemove(uplink.Id, out _);

                var currentData = new SampleData<DeviceSystemStatus>(previousDeviceStatus, currentDeviceStatus);
                var lastUplink = new SampleData<InterfaceStatistics>(lastStats, currentStats);
                var state = (PollerState)item.State;
                var cpuType = state.CpuUtilizationType;
                // Without additional per-device statistics, or after a false uptime reset, uptime
                // is carried over from the last statistics, or set to 0 when there are none.
                if (!currentStats.HasAdditionalPerDeviceStatistics || lastStats != null && SampleMapper.IsFalseReset(lastUplink.Last.UptimeDate, lastUplink.Current.UptimeDate))
                {
                    // When missing previous/current uptimeDate data, use an old/lastly mapped value
                    currentStats.UptimeDate = lastStats?.UptimeDate ?? 0;
                }
                LinkHealthSample linkHealthSample;
                // A full sample needs a baseline. The first reading after a gap, or with no
                // previous device or interface status, yields only a partial sample.
                if (refreshed || previousDeviceStatus == null || lastStats == null)
                    linkHealthSample = SampleMapper.ToPartialSample (currentData, uplink, item.SampleDate, lastUplink);
                else
                    linkHealthSample = SampleMapper.ToSample(currentData, uplink, item.SampleDate, state, lastUplink, cpuType);
                // The code logs a value of 300 in either direction as maximum utilisation reached,
                // with the raw octet counters and elapsed time, when a baseline exists.
                if (linkHealthSample.UtilisationIn == 300 || linkHealthSample.UtilisationOut == 300)
                {
                    if (lastStats != null)
                    {
                        var extraRaw = $"[Last RxOctets]:{lastStats.RxOctets}\t" +
                                       $"[Current RxOctets]:{currentStats.RxOctets}\t" +
                                       $"[Last TxOctets]:{lastStats.TxOctets}\t" +
                                       $"[Current TxOctets]:{currentStats.TxOctets}\t" +
                                       $"[Elapsed Time]:{SampleMapper.ToElapsedTime(lastUplink.Last.LastUpdated, lastUplink.Current.LastUpdated)}";
                        log.InfoFormat("Maximum Utilization Reached [WatchId]:{0}\t[UtilzationIn]:{1}\t[UtilzationOut]:{2}", uplink.ApiId, linkHealthSample.UtilisationIn, linkHealthSample.UtilisationOut);
                        log.InfoFormat("Raw sample data {0}", extraRaw);
                    }
                }

                samples.Add (linkHealthSample);
                // Stored after the sample is built, so the next poll uses this reading as its
                // baseline.
                lastInterfaceStats[uplink.Id] = currentStats;
            }
            OnSamplesCollected(samples);
        }

        private void ProducePerformanceSamples ( PollItem<Device> item, IReadOnlyCollection < AppRouteStatistics > appRouteSessions )
        {
            var samples = new List<Sample>();
            var device = item.Target;
            var tunnels = device.Tunnels;
            // Performance tests hang off tunnel watches whose tunnel is known to the device; each
            // test is matched to a watch whose ApiId equals the test Id.
            var performanceWatches = device.Watches.Where(watch => watch.Type == WatchType.Tunnel);
            foreach (var watch in performanceWatches)
            {
                if (!tunnels.TryGetValue(watch.ApiId, out var tunnel))
                    continue;
                // Each Tunnel has multiple performanceTests (an appRoute watch)
                foreach (var performance in tunnel.PerformanceTests)
                {
                    // SingleOrDefault throws if several watches share that ApiId; OnPollAsync then
                    // produces unreachable samples.
                    var performanceStats = device.Watches.SingleOrDefault( perf => perf.ApiId == performance.Id);
                    if (performanceStats == null)
                        continue;
                    if (!TryGetAppRouteData(appRouteSessions, device.Name,
                                 performance.From, tunnel.DestinationId, performance.To, out var appRouteData))
                        continue;
                    // The mean latency fills all three latency values. Loss is given as 1000 sent
                    // and 1000 − MeanLoss×10 received, for example MeanLoss 2 gives 980 of 1000.
                    var sample = SampleBuilder.ForPrecisionSample(item.SampleDate, performanceStats.Id)
                                              .WithJitter(appRouteData.MeanJitter)
                                              .WithLatency(appRouteData.MeanLatency, appRouteData.MeanLatency, appRouteData.MeanLatency)
                                              .WithPacketLossPercentage(1000, 1000 - (appRouteData.MeanLoss * 10))
                                              .WhenSampleCollected()
                                              .Create();
                    samples.Add(sample);
                }
            }
            OnSamplesCollected(samples);
        }

        private void ProduceTunnelsSamples(PollItem<Device> item, IReadOnlyList<BFDSession> bfdSessions, IReadOnlyList<TunnelStatistics> tunnelStatistics)
        {
            var samples = new List<Sample>();
            var device = item.Target;
            var tunnels = device.Tunnels;
            // Starts true, so a tunnel without a previous aggregate gets a partial maroon sample;
            // only the branch with a previous aggregate reassigns it.
            var linkRefreshSate = true;
            var tunnelWatches = device.Watches.Where(watch => watch.Type == WatchType.Tunnel).ToList();
            foreach (var watch in tunnelWatches)
            {
                // Tunnel state is keyed per device and watch, so the same tunnel watched from two
                // devices keeps separate counters.
                var key = new CacheKey(device, watch, device.Name);

                var aggregate = new TunnelAggregate();
                if (tunnels.TryGetValue(watch.ApiId, out var tunnel))
                {
                    var currentAggregate = MapTunnelAggregate(device.Name, tunnel.DestinationId, bfdSessions, tunnelStatistics);
                    // The lock protects the shared dictionary from concurrent polls of other
                    // devices.
                    lock (lastSessionStatuses)
                    if (lastSessionStatuses.TryGetValue(key, out var previous))
                    {
                        // The sample aggregate is built from the previous and current readings
                        // before the current one becomes the stored baseline.
                        aggregate.Update(previous, currentAggregate);
                        lastSessionStatuses[key] = currentAggregate;
                        // A drop in either counter is read as a counter reset and makes this
                        // sample partial. For example, previous Rx 5000 and current Rx 1200 gives
                        // true.
                        linkRefreshSate = currentAggregate.RxOctets < previous.RxOctets || currentAggregate.TxOctets < previous.TxOctets;
                    }
                    else
                    {
                        // New link, no previous reference
                        lastSessionStatuses.Add(key, currentAggregate);
                    }
                    var sampleBuilder = SampleBuilder.ForTunnel(item.SampleDate, watch.Id);
                    // A partial maroon blip, or byte counts with green when any matching BFD
                    // session is up and red when none is.
                    var sample = linkRefreshSate ? sampleBuilder.Graph.MaroonBlip(partialSample: true).Create()
                                                 : sampleBuilder.WithBytesInOut((ulong)aggregate.RxOctets, (ulong)aggregate.TxOctets)
                                                                .Graph.BlipColor(aggregate.IsLinkUp ? TunnelBlipColor.Green : TunnelBlipColor.Red)
                                                                .Create();
                    samples.Add(sample);
                }
            }
            OnSamplesCollected(samples);
        }

        /// <summary>
        /// On authentication failure, uplinks get a blue blip and tunnels a mustard blip; other
        /// watch types get no sample.
        /// </summary>
        private void ProduceAuthFailureSamples(PollItem<Device> item)
        {
            ProduceErrorSamples(item, watch =>
            {
                switch (watch.Type)
                {
                    case WatchType.Uplink:
                        return SampleBuilder.ForUplink(item.SampleDate, watch.Id).Graph.BlueBlip().Create();
                    case WatchType.Tunnel:
                        return SampleBuilder.ForTunnel(item.SampleDate, watch.Id).Graph.MustardBlip().Create();
                    default:
                        return null;
                }
            });
        }

        /// <summary>
        /// Every uplink and tunnel watch is marked stale even when the factory returns null, and
        /// samples are sent only if at least one was built.
        /// </summary>
        private void ProduceErrorSamples(PollItem<Device> item, Func<Watch, Sample> factory)
        {
            var watches = GetWatches(item).ToList();
            if (watches.Count == 0)
                return;
            var samples = new List<Sample>();
            foreach (var watch in watches)
            {
                var sample = factory(watch);
                if (sample != null)
                    samples.Add(sample);
                staleWatches[watch.Id] = true;
            }

            if (samples.Count > 0)
            {
                log.DebugFormat("Producing error samples for '{0}'", item.Target.Name);
                OnSamplesCollected(samples);
            }
        }

        private void ProduceUnreachableSamples(PollItem<Device> item)
        {
            ProduceErrorSamples(item, watch => SampleMapper.ToUnreachableSample(watch, item.SampleDate));
        }

        /// <summary>
        /// Matches sessions and statistics on both device name and destination system IP. The link
        /// counts as up when any matching session is not "down", so no matching sessions means
        /// down. Rx and Tx are summed over matching entries, giving 0 when none match.
        /// </summary>
        private static TunnelAggregate MapTunnelAggregate(string tunnelName, string destination, IReadOnlyList<BFDSession> bfdSessions, IReadOnlyList<TunnelStatistics> tunnelStatistics)
        {
            return new TunnelAggregate
            {
                IsLinkUp = bfdSessions.Where(stats => stats.VdeviceHostName == tunnelName && stats.SystemIp == destination)
                                      .Any(session => session.State != linkDown),
                RxOctets = tunnelStatistics.Where(stats => stats.VdeviceHostName == tunnelName && stats.SystemIp == destination)
                                           .Sum(stats => stats.RxOctets),
                TxOctets = tunnelStatistics.Where(stats => stats.VdeviceHostName == tunnelName && stats.SystemIp == destination)
                                           .Sum(stats => stats.TxOctets)
            };
        }

        /// <summary>
        /// Needs an exact match on host name, both colors and remote IP, with Index 0.
        /// SingleOrDefault throws when more than one entry matches.
        /// </summary>
        private static bool TryGetAppRouteData(IEnumerable<AppRouteStatistics> appRouteSessions, string networkFrom, string linkFrom, string networkTo, string linkTo, out AppRouteStatistics appRouteData)
        {
            appRouteData = appRouteSessions.SingleOrDefault(appRoute => appRoute.VdeviceHostName == networkFrom && appRoute.LocalColor == linkFrom &&
                                                                       appRoute.RemoteIp == networkTo && appRoute.RemoteColor == linkTo && appRoute.Index == 0);
            return appRouteData != null;
        }
    }
}

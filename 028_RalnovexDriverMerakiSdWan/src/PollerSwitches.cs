/*
 * Produces monitoring samples for the switches under a controller poll item: uplink samples from
 * device availability, and ethernet-port samples from port status, per-port packet counters and
 * port usage history. PollAsync returns nothing when no switch has a port or uplink watch.
 * Otherwise it bulk-queries port statuses and usage for qualifying switches, awaits the caller's
 * availability task, and then runs one task per switch, each adding to a shared concurrent bag. A
 * bulk failure replaces the whole result with error samples, and cancellation returns an empty
 * result. A switch missing from availability, or one whose own work fails, gets error samples only
 * for itself. Per-port stability values persist across polls in the injected StabilityMetricCache,
 * keyed by switch id and port id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Samples;
using log4net;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public sealed class PollerSwitches: IPollerSwitches
    {
        /// <summary>
        /// Multiplier applied to the usage figures read from the port usage history; for example, a
        /// Downstream value of 5 becomes 5120.
        /// </summary>
        private const int bytesPerKB = 1024;
        /// <summary>
        /// Description of the packet counter row whose value is summed as the port's packet total;
        /// it is matched after trimming and ignoring case.
        /// </summary>
        private const string packetTotal = "Total";
        private static readonly TimeSpan apiQueryPeriod= TimeSpan.FromMinutes(15);
        /// <summary>
        /// Descriptions of packet counter rows that are summed as errors; lookups ignore case, but
        /// CountPacketErrors trims the description before checking.
        /// </summary>
        private static readonly HashSet<string> packetErrors = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CRC align errors",
        };
        /// <summary>
        /// Status strings under which an enabled port counts as up; any other status on an enabled
        /// port, including null, makes it operationally down.
        /// </summary>
        private static readonly HashSet<string> portUpStates = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Connected",
            "Sub-gigabitspeed"
        };
        /// <summary>
        /// Shared empty results returned when switch traffic is excluded, when no switch qualifies
        /// for the bulk queries, or when the usage query fails; callers receive them only through
        /// read-only interfaces.
        /// </summary>
        private static Dictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> emptyPortStatus =
            new Dictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>>();
        private static Dictionary<string, SwitchPortUsageByDeviceByIntervalDto> emptyPortUsage =
            new Dictionary<string, SwitchPortUsageByDeviceByIntervalDto>();

        private readonly IMerakiApi api;
        private readonly ILog log;
        /// <summary>
        /// Keeps stability metrics across polls; CreateSwitchSample fetches one per switch and port
        /// and updates it on every poll where the port has a status.
        /// </summary>
        private readonly StabilityMetricCache stabilityMetricCache;

        /// <summary>
        /// Every dependency is required, so a null argument fails here instead of during a poll.
        /// </summary>
        public PollerSwitches(IMerakiApi api, ILog log, StabilityMetricCache stabilityMetricCache)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.stabilityMetricCache = stabilityMetricCache ?? throw new ArgumentNullException(nameof(stabilityMetricCache));
        }

        /// <summary>
        /// Fallback for the whole controller: one uplink error sample per uplink watch, followed by
        /// one port error sample per ethernet-port watch, across all switches. PollAsync returns
        /// this when the bulk query or the availability task throws.
        /// </summary>
        public IEnumerable<Sample> CreateErrorSamples(PollItem<Controller> item)
        {
            IList<Sample> switchUplinkErrorSamples = CreateSwitchUplinkErrorSamples(item);
            IList<Sample> switchEthernetPortErrorSamples = CreateSwitchErrorSamples(item);
            return switchUplinkErrorSamples.Concat(switchEthernetPortErrorSamples);
        }

        /// <summary>
        /// The caller starts deviceAvailabilities. It is awaited only after the bulk port data
        /// arrives, so both requests can be in flight at the same time.
        /// </summary>
        public async Task<IEnumerable<Sample>> PollAsync(PollItem<Controller> item, LogContext logContext,
            Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities, CancellationToken cancellationToken)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (logContext == null)
            {
                throw new ArgumentNullException(nameof(logContext));
            }

            if (deviceAvailabilities == null)
            {
                throw new ArgumentNullException(nameof(deviceAvailabilities));
            }

            try
            {
                log.DebugFormat("{0}: Start producing Switch samples", logContext);
                List<Switch> switches = item.Target.Children.OfType<Switch>().ToList();
                var samples = new ConcurrentBag<Sample>();
                // Both checks look at every switch's watches; polling continues if either kind of
                // watch exists anywhere.
                var hasEthernetSwitches = switches.SelectMany(device => device.Watches.OfType(WatchType.METRIC_TYPE_ETHERNET_PORT)).Any();
                var hasUplinkMetrics = switches.SelectMany(device => device.Watches.OfType(WatchType.METRIC_TYPE_UPLINK)).Any();
                if (!hasEthernetSwitches && !hasUplinkMetrics)
                {
                    return samples;
                }

                // The clone keeps the added "Querying" entry out of the caller's context; each
                // switch later clones this context again.
                var switchContextData = logContext.Clone();
                switchContextData.Add("Querying", "Switches");
                IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> portStatuses;
                IReadOnlyDictionary<string, SwitchPortUsageByDeviceByIntervalDto> switchPortUsage;
                IReadOnlyDictionary<string, DeviceAvailabilityDto> deviceStatusByDeviceId;
                try
                {
                    (portStatuses, switchPortUsage) = await GetSwitchPortDataAsync(item, switches, switchContextData, cancellationToken);
                    deviceStatusByDeviceId = await deviceAvailabilities;
                    log.DebugFormat("{0}: Finished Bulk Querying Switch data", logContext);
                }
                catch (OperationCanceledException)
                {
                    log.WarnFormat("{0}: OperationCanceled producing Switch samples", switchContextData);
                    return samples;
                }
                catch (Exception exception)
                {
                    log.ErrorFormat("{0}: Error producing Switch samples: {1}", switchContextData, exception);
                    return CreateErrorSamples(item);
                }

                // Per-switch failures are handled inside PollSwitchAsync and turned into error
                // samples, so one bad switch does not stop the others.
                await PollSwitchesAsync(item, switchContextData, deviceStatusByDeviceId, portStatuses, switches, samples, switchPortUsage, cancellationToken);

                log.InfoFormat(
                    "{0}: Produced {1} switch sample(s) for [{2}]",
                    switchContextData,
                    samples.Count,
                    string.Join(",", samples.Select(x => x.WatchId)));

                return samples;
            }
            finally
            {
                // Runs on every exit, including the early returns and the exceptions thrown by the
                // argument checks above.
                log.DebugFormat("{0}: End producing Switch samples", logContext);
            }
        }

        /// <summary>
        /// Adds an uplink error sample and a port error sample for one switch, each only if the
        /// switch has the matching watch. This path passes a port count of 0, whereas the
        /// controller-wide version passes the switch's port count.
        /// </summary>
        private void CreateSwitchErrorSamples(PollItem<Controller> item, Network.Switch switchDevice,
            ConcurrentBag<Sample> samples)
        {
            var uplinkErrorSample = CreateSwitchUplinkErrorSample(item, switchDevice);
            if (uplinkErrorSample != null)
            {
                samples.Add(uplinkErrorSample);
            }

            var switchPortErrorSample = CreateSwitchErrorSample(item, switchDevice);
            if (switchPortErrorSample != null)
            {
                samples.Add(switchPortErrorSample);
            }
        }

        private async Task PollSwitchesAsync(PollItem<Controller> item, LogContext logContext, IReadOnlyDictionary<string, DeviceAvailabilityDto> deviceAvailabilities, IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> switchPortStatuses,
            IReadOnlyList<Switch> switches, ConcurrentBag<Sample> samples,
            IReadOnlyDictionary<string, SwitchPortUsageByDeviceByIntervalDto> switchPortUsage,
            CancellationToken cancellationToken)
        {
            // Select is lazy: no PollSwitchAsync call starts until Task.WhenAll enumerates the
            // sequence, so the log line counts switches, not started tasks.
            var switchTasks = switches.Select(switchDevice =>
                PollSwitchAsync(item, logContext, switchDevice, deviceAvailabilities, switchPortStatuses, samples, switchPortUsage, cancellationToken));
            log.DebugFormat("{0}: Added {1} switch tasks to task scheduler", logContext, switches.Count);
            await Task.WhenAll(switchTasks);
        }

        private async Task<(IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>>, IReadOnlyDictionary<string, SwitchPortUsageByDeviceByIntervalDto>)> GetSwitchPortDataAsync(PollItem<Controller> item, List<Switch> switches,
            LogContext switchContextData, CancellationToken cancellationToken)
        {
            // With traffic and errors excluded, no bulk queries are made; PollSwitchAsync then
            // takes its else branch and emits all-good port samples.
            if (item.Target.ExcludeSwitchTrafficAndErrors)
                return (emptyPortStatus, emptyPortUsage);

            // Only switches that have at least one port and an ethernet-port watch are queried.
            // For example, A (3 ports, watch), B (0 ports, watch) and C (2 ports, no watch) give
            // ["A"].
            var switchPortsSerials = switches.Where(sw => sw.Ports.Count > 0 && sw.Watches.OfType(WatchType.METRIC_TYPE_ETHERNET_PORT).Any())
                .Select(sw => sw.Id).ToArray();
            if (switchPortsSerials.Length == 0)
                return (emptyPortStatus, emptyPortUsage);

            // Both queries start before either is awaited, so they run concurrently over the same
            // 15-minute period. The usage query swallows its own errors; the status query does
            // not.
            var portUsageTask = QuerySwitchPortUsageAsync(item, apiQueryPeriod, switchPortsSerials,
                switchContextData, cancellationToken);
            var portStatusesTask = QuerySwitchPortStatusesAsync(item, apiQueryPeriod,
                switchPortsSerials,
                switchContextData, cancellationToken);

            // If the status task faults or is cancelled, WhenAll throws here. Otherwise both tasks
            // have completed, and reading Result does not block.
            await Task.WhenAll(portStatusesTask, portUsageTask);
            var portStatuses = portStatusesTask.Result;
            var switchPortUsage = portUsageTask.Result;
            return (portStatuses, switchPortUsage);
        }

        private async Task PollSwitchAsync(PollItem<Controller> item, LogContext logContext, Switch switchDevice,
            IReadOnlyDictionary<string, DeviceAvailabilityDto> deviceAvailabilities,
            IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>> switchPortStatuses,
            ConcurrentBag<Sample> samples,
            IReadOnlyDictionary<string, SwitchPortUsageByDeviceByIntervalDto> switchPortUsage,
            CancellationToken cancellationToken)
        {
            var switchContext = logContext.Clone();
            switchContext.Add("Switch", new {switchDevice.Id, switchDevice.Name});

            try
            {
                // A switch absent from the availability result gets error samples and no packet
                // query.
                if (!deviceAvailabilities.ContainsKey(switchDevice.Id))
                {
                    log.WarnFormat("{0}:No switch in API response)", switchContext);
                    CreateSwitchErrorSamples(item, switchDevice, samples);
                    return;
                }

                var hasEthernetPortWatch = switchDevice.Watches.OfType(WatchType.METRIC_TYPE_ETHERNET_PORT).Any();
                Sample uplinkSample;
                Sample ethernetPortSample;
                // The per-port data path runs only when traffic is not excluded and the switch has
                // a port watch. Otherwise the switch gets an uplink sample plus an all-good port
                // sample.
                if (!item.Target.ExcludeSwitchTrafficAndErrors & hasEthernetPortWatch)
                {
                    // Packet counters are fetched for each switch on its own and keyed by port id.
                    // A duplicate port id makes ToDictionary throw, which is caught below and
                    // turns into error samples.
                    var packetData = (await this.api.GetDeviceSwitchPortsStatusesPacketsAsync(switchDevice.Id, item.Interval, switchContext, cancellationToken))
                        .ToDictionary(data => data.PortId);
                    // When the bulk status query returned nothing for this switch, portStatuses
                    // is empty and every port is marked missing.
                    if (!switchPortStatuses.TryGetValue(switchDevice.Id, out var portStatuses))
                        portStatuses = new Dictionary<string, SwitchPortStatusDto>();
                    uplinkSample = CreateSwitchUplinkSample(item, switchDevice, deviceAvailabilities);
                    ethernetPortSample = CreateSwitchSample(item, switchDevice, packetData, portStatuses, this.stabilityMetricCache, switchPortUsage);
                }
                else
                {
                    uplinkSample = CreateSwitchUplinkSample(item, switchDevice, deviceAvailabilities);
                    ethernetPortSample = CreateSwitchSample(item, switchDevice);
                }

                if (uplinkSample != null)
                {
                    samples.Add(uplinkSample);
                }

                if (ethernetPortSample != null)
                {
                    samples.Add(ethernetPortSample);
                }
            }
            catch (Exception)
            {
                log.WarnFormat("{0}: Error producing switch sample", switchContext);
                CreateSwitchErrorSamples(item, switchDevice, samples);
            }
        }

        /// <summary>
        /// Usage is keyed by serial. Any exception, including cancellation or duplicate serials in
        /// ToDictionary, is logged and replaced with the shared empty result, so ports report zero
        /// traffic instead of failing the poll.
        /// </summary>
        private async Task<IReadOnlyDictionary<string, SwitchPortUsageByDeviceByIntervalDto>> QuerySwitchPortUsageAsync(
            PollItem<Controller> item, TimeSpan portStatusPeriod, string[] enabledSwitchPortDetail,
            LogContext switchContextData, CancellationToken cancellationToken)
        {
            try
            {
                var portUsageResult = (await this.api.GetOrganizationSwitchPortsUsageHistoryByDeviceByIntervalAsync(
                    item.Target.OrganizationId,
                    portStatusPeriod,
                    item.Interval,
                    switchContextData, enabledSwitchPortDetail, cancellationToken)).ToDictionary(use => use.Serial);
                return portUsageResult;
            }
            catch (Exception exception)
            {
                log.ErrorFormat("{0}: Error Querying Switch Port Usage: {1}", switchContextData, exception);
                return emptyPortUsage;
            }
        }

        /// <summary>
        /// Returns each serial's port map as supplied by the DTO. Cancellation or a null response
        /// becomes a TaskCanceledException, which PollAsync treats as cancellation.
        /// </summary>
        private async Task<IReadOnlyDictionary<string, IReadOnlyDictionary<string, SwitchPortStatusDto>>> QuerySwitchPortStatusesAsync(
            PollItem<Controller> item, TimeSpan timespan, string[] switchPortsSerials, LogContext logContext,
            CancellationToken cancellationToken)
        {
            var result = await api.GetOrganizationSwitchPortsStatusesBySwitchAsync(
                item.Target.OrganizationId,
                timespan: timespan,
                logContext,
                switchPortsSerials,
                cancellationToken);
            if (cancellationToken.IsCancellationRequested || result == null)
            {
                throw new TaskCanceledException();
            }
            return result.ToDictionary(status => status.Serial, status => status.Ports);
        }

        /// <summary>
        /// Uses only the first ethernet-port watch and builds the failure sample with a port count
        /// of 0; returns null when the switch has no such watch.
        /// </summary>
        internal Sample CreateSwitchErrorSample(PollItem<Controller> item, Network.Switch switchDevice)
        {
            var watch = switchDevice.Watches.FirstOrDefault(watch => watch.Type == WatchType.METRIC_TYPE_ETHERNET_PORT);
            if (watch == null)
            {
                log.WarnFormat("No switch watch for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            var builder = SampleBuilder.ForSwitch(item.SampleDate, watch.Id, 0);
            return builder
                .WhenPollingFails()
                .Create();
        }

        /// <summary>
        /// Unlike the per-switch version, this emits a sample for every ethernet-port watch on
        /// every switch, each sized to that switch's port count.
        /// </summary>
        internal IList<Sample> CreateSwitchErrorSamples(PollItem<Controller> item)
        {
            var switchPortSamples = new List<Sample>();

            foreach (var switchDevice in item.Target.Children.OfType<Switch>())
            {
                foreach (var watch in switchDevice.Watches.OfType(WatchType.METRIC_TYPE_ETHERNET_PORT))
                {
                    var builder = SampleBuilder.ForSwitch(item.SampleDate, watch.Id, switchDevice.Ports.Count);
                    SwitchSample switchSample = builder
                        .WhenPollingFails()
                        .Create();
                    switchPortSamples.Add(switchSample);
                }
            }

            log.DebugFormat("Producing {0} switch port poll error sample(s) for '{1} ({2})'",
                switchPortSamples.Count, item.Target.Name, item.Target.Id);
            return switchPortSamples;
        }

        /// <summary>
        /// Used when no per-port data is gathered. Every configured port is marked good, with no
        /// traffic, errors or stability, and each port builder is closed with Create before the
        /// switch sample is created.
        /// </summary>
        private Sample CreateSwitchSample(PollItem<Controller> item, Network.Switch switchDevice)
        {
            var watch = switchDevice.Watches.FirstOrDefault(watch => watch.Type == WatchType.METRIC_TYPE_ETHERNET_PORT);
            if (watch == null)
            {
                log.WarnFormat("No switch watch for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            ISwitchBuilderState builderState = SampleBuilder.ForSwitch(item.SampleDate, watch.Id, switchDevice.Ports.Count);

            foreach (var port in switchDevice.Ports)
            {
                builderState.WithPort(port.Index)
                    .WithState(PortState.PORT_STATE_GOOD)
                    .Create();
            }

            return builderState.Create();
        }

        internal Sample CreateSwitchSample(PollItem<Controller> item, Network.Switch switchDevice,
            IReadOnlyDictionary<string, SwitchPortsPacketsDto> packetData,
            IReadOnlyDictionary<string, SwitchPortStatusDto> switchPortStatuses,
            StabilityMetricCache stabilityMetricCache,
            IReadOnlyDictionary<string, SwitchPortUsageByDeviceByIntervalDto> switchPortUsage)
        {
            var watch = switchDevice.Watches.FirstOrDefault(watch => watch.Type == WatchType.METRIC_TYPE_ETHERNET_PORT);
            if (watch == null)
            {
                log.WarnFormat("No switch watch for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            ISwitchBuilderState builderState = SampleBuilder.ForSwitch(item.SampleDate, watch.Id, switchDevice.Ports.Count);

            // The usage entry is looked up once per switch; without one, every port on this switch
            // reports zero traffic.
            var foundOverrideForDevice = switchPortUsage.TryGetValue(switchDevice.Id, out var switchPortUsageOverrideForDevice);
            foreach (var port in switchDevice.Ports)
            {
                // A port without a status entry is marked missing and skipped, so it gets no
                // traffic, errors or state, and its stability metric is not updated.
                if (!switchPortStatuses.TryGetValue(port.Id, out var portStatus))
                {
                    builderState.WithPortMissing(port.Index);
                    
                    continue;
                }

                var txBitsPerSecond = 0L;
                var rxBitsPerSecond = 0L;
                if (foundOverrideForDevice)
                {
                    // SingleOrDefault throws if two usage entries share a port id, and Last throws
                    // on an empty Intervals list. Either exception reaches PollSwitchAsync, which
                    // emits error samples for the switch.
                    var portUsageIntervals = switchPortUsageOverrideForDevice.Ports.Where(p => p.PortId == port.Id).SingleOrDefault();
                    // Only the last interval is used. For example, Downstream 200 and Upstream 50
                    // give tx 204800 and rx 51200; a port with no usage entry keeps 0.
                    var data = portUsageIntervals?.Intervals.Last().Data.Usage;
                    txBitsPerSecond = (data?.Downstream ?? 0) * bytesPerKB;
                    rxBitsPerSecond = (data?.Upstream ?? 0) * bytesPerKB;
                }

                // Passes the Total field of each counter row as the value to sum.
                CountPacketErrors(packetData, port, dto => dto.Total, out var totalErrors, out var totalPackets);

                // A port is bad when disabled, or when enabled with a status outside portUpStates.
                // For example, enabled "Disconnected" is bad, disabled "Connected" is bad, and
                // enabled "connected" is good.
                var portState = IsPortOperationallyDown(portStatus) || IsPortAdministrativelyDown(portStatus) ? PortState.PORT_STATE_BAD : PortState.PORT_STATE_GOOD;
                // The metric is updated before its value is read, so this poll's state counts
                // toward the reported stability.
                var stabilityMetric = stabilityMetricCache.Get(switchDevice.Id, port.Id);
                stabilityMetric.Update(portState);

                builderState.WithPort(port.Index)
                    .WithTraffic(
                        sentBytes: txBitsPerSecond, 
                        receivedBytes: rxBitsPerSecond, 
                        speed: port.Speed, 
                        interval: item.Interval)
                    .WithErrors(
                        totalErrors: totalErrors,
                        totalPackets: totalPackets)
                    .WithStability(stabilityMetric.Value)
                    .WithState(portState)
                    .Create();
            }

            return builderState.Create();
        }

        /// <summary>
        /// Builds the uplink failure sample from the first uplink watch; returns null when the
        /// switch has none.
        /// </summary>
        internal Sample CreateSwitchUplinkErrorSample(PollItem<Controller> item, Network.Switch switchDevice)
        {
            var watch = switchDevice.Watches.FirstOrDefault(watch => watch.Type == WatchType.METRIC_TYPE_UPLINK);
            if (watch == null)
            {
                log.WarnFormat("No uplink watch for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            return SampleBuilder.ForUplink(item.SampleDate, watch.Id)
                .Graph.BlueBlip()
                .Create();
        }

        /// <summary>
        /// One sample per uplink watch across all switches. OfType converts the list to the Sample
        /// element type and also drops any null entries.
        /// </summary>
        internal IList<Sample> CreateSwitchUplinkErrorSamples(PollItem<Controller> item)
        {
            var switchUplinkSamples = item.Target.Children.OfType<Switch>()
                .Watches()
                .Where(watch => watch.Type == WatchType.METRIC_TYPE_UPLINK)
                .Select(watch => SampleBuilder.ForUplink(item.SampleDate, watch.Id)
                    .Graph.BlueBlip()
                    .Create())
                .ToList();

            log.DebugFormat("Producing {0} switch uplink poll error sample(s) for '{1} ({2})'",
                switchUplinkSamples.Count, item.Target.Name, item.Target.Id);
            return switchUplinkSamples.OfType<Sample>().ToList();
        }

        /// <summary>
        /// Depends only on whether IsDeviceUp reports the switch id as up in the availability
        /// result: red blip if not, no blip if so. Returns null when there is no uplink watch.
        /// </summary>
        internal Sample CreateSwitchUplinkSample(
            PollItem<Controller> item,
            Network.Switch switchDevice,
            IReadOnlyDictionary<string, DeviceAvailabilityDto> deviceAvailabilities)
        {
            var watch = switchDevice.Watches.FirstOrDefault(watch => watch.Type == WatchType.METRIC_TYPE_UPLINK);
            if (watch == null)
            {
                log.WarnFormat("No uplink watch for switch: {0} ({1})", switchDevice.Name, switchDevice.Id);
                return null;
            }

            var builder = SampleBuilder.ForUplink(item.SampleDate, watch.Id);
            if (!deviceAvailabilities.IsDeviceUp(switchDevice.Id))
            {
                return builder.Graph.RedBlip().Create();
            }

            return builder.Graph.NoBlip().Create();
        }

        /// <summary>
        /// Sums counter rows by trimmed description. A port without packet data gets 0 and 0. For
        /// example, rows "Total"=1000, " CRC align errors "=3 and "Broadcast"=50 give 1000 packets
        /// and 3 errors, and repeated "Total" rows are added together.
        /// </summary>
        private static void CountPacketErrors(IReadOnlyDictionary<string, SwitchPortsPacketsDto> packetData,
            Network.Port port, Func<PortPacketStatusDto, long> valueAccessor,
            out long totalErrors, out long totalPackets)
        {
            if (!packetData.TryGetValue(port.Id, out var switchPortData))
            {
                totalErrors = 0;
                totalPackets = 0;
                return;
            }

            var errorsCount = 0L;
            var packetsCount = 0L;
            foreach (var switchPortStatus in switchPortData.Packets)
            {
                var description = switchPortStatus.Description?.Trim() ?? string.Empty;

                if (description.Equals(packetTotal, StringComparison.OrdinalIgnoreCase))
                {
                    packetsCount += valueAccessor(switchPortStatus);
                }

                if (packetErrors.Contains(description))
                {
                    errorsCount += valueAccessor(switchPortStatus);
                }
            }

            totalErrors = errorsCount;
            totalPackets = packetsCount;
        }

        /// <summary>
        /// A disabled port counts as administratively down whatever its reported status.
        /// </summary>
        private static bool IsPortAdministrativelyDown(SwitchPortStatusDto portStatus)
        {
            return !portStatus.Enabled;
        }

        /// <summary>
        /// Requiring Enabled keeps this exclusive of the administrative case, so each bad port has
        /// exactly one cause.
        /// </summary>
        private static bool IsPortOperationallyDown(SwitchPortStatusDto portStatus)
        {
            return portStatus.Enabled && !portUpStates.Contains(portStatus.Status);
        }

    }
}

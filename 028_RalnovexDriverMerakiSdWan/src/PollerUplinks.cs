/*
 * Turns one controller poll into uplink samples: traffic, state and loss/latency for each device
 * watch. PollAsync starts the usage, status and optional loss/latency queries in parallel and
 * waits for them together with the supplied availability task. CreateSamples then indexes the
 * results by network, serial and interface and walks each device. For each device, availability
 * decides between red down samples and per-watch state samples, while loss/latency samples are
 * built independently from a map keyed by serial, uplink and IP. Query failures other than
 * cancellation degrade to empty data, and failures elsewhere replace the whole result with blue
 * error samples from CreateErrorSamples.
 */
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Samples;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public sealed class PollerUplinks : IPollerUplinks
    {
        #region Private statics

        /// <summary>
        /// Matches uplink entries by interface name ignoring case; it is applied with Distinct
        /// before the case-insensitive dictionary is built, so names differing only in case do not
        /// become duplicate keys there.
        /// </summary>
        private static readonly GenericEqualityComparer<DeviceUplinkDto> uplinkStatusComparer =
            new GenericEqualityComparer<DeviceUplinkDto>((a, b) =>
                string.Equals(a.Interface, b.Interface, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Treats two precision samples as the same when watch and timestamp match; because
        /// timestamps are rounded to the minute, two points in one minute would otherwise both be
        /// kept.
        /// </summary>
        private static readonly GenericEqualityComparer<Sample> performanceTestComparer =
            new GenericEqualityComparer<Sample>((a, b) => a.TimestampUtc == b.TimestampUtc && a.WatchId == b.WatchId);

        /// <summary>
        /// Shared read-only empty interface map, used when a serial is missing from the status
        /// response so that every watch of that device falls through to a maroon sample.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, DeviceUplinkDto> emptyUplinkStatuses =
            new Dictionary<string, DeviceUplinkDto>();

        /// <summary>
        /// Used instead of a query when no device has an UPLINKPERFORMANCE watch; its zero count
        /// makes CreateUplinkPerformanceTestSamples return nothing at once.
        /// </summary>
        private static readonly IReadOnlyDictionary<(string Serial, string Uplink, string IP), UplinkLossAndLatencyDto>
            emptyLossAndLatency = new Dictionary<(string Serial, string Uplink, string IP), UplinkLossAndLatencyDto>();

        #endregion

        /// <summary>
        /// Both dependencies are required, so a null one fails at construction rather than on the
        /// first poll.
        /// </summary>
        public PollerUplinks(IMerakiApi api, ILog log)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        private readonly IMerakiApi api;
        private readonly ILog log;

        #region IPollerUplinks
        /// <inheritdoc />
        public IEnumerable<Sample> CreateErrorSamples(PollItem<Controller> item)
        {
            // One blue blip per UPLINK watch of the controller's children, stamped with the poll's
            // sample date; UPLINKPERFORMANCE watches get no error sample.
            var samples = item.Target.Children.Watches.Where(watch => watch.Type == WatchType.UPLINK)
                .Select(watch => SampleBuilder.ForUplink(item.SampleDate, watch.Id)
                    .Graph
                        .BlueBlip()
                        .Create())
                .ToList();
            log.DebugFormat(
                "Producing {0} uplink poll error samples(s) for \t[PollingId:{1}]\t[Name:{2}]\t[ApiId:{3}]",
                item.PollItemId, samples.Count, item.Target.Name, item.Target.Id);

            return samples;
        }

        /// <inheritdoc />
        /// <remarks>
        /// <para>Not all multi-wan devices will have requested statistics, maintain a 'Down' sample for such cases</para>
        /// <para>Only provide metimg samples if the corresponding uplink metric is available (online)</para>
        /// <para>Metrics: traffic, state and loss/latency polling</para>
        /// <para>Availability is a pre-condition for traffic and state - loss/latency is sampled independently</para>
        /// <para>Availability will cause all samples to be 'Down' when the device is offline</para>
        /// </remarks>
        public async Task<IEnumerable<Sample>> PollAsync(PollItem<Controller> item, LogContext logContext, Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities, CancellationToken cancellationToken)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (logContext == null) throw new ArgumentNullException(nameof(logContext));
            if (deviceAvailabilities == null) throw new ArgumentNullException(nameof(deviceAvailabilities));

            try
            {
                log.DebugFormat("{0}: Start producing uplink samples", logContext);
                var controller = item.Target;

                var cameras = controller.Children.OfType<Device>().ToList();

                bool pollUplinkUsage = cameras.Watches(WatchType.UPLINK).Any();
                bool pollUplinkLossAndLatency = cameras.Watches(WatchType.UPLINKPERFORMANCE).Any();

                // Without any UPLINK watch the method returns an empty list, so loss/latency is
                // not queried either, even when UPLINKPERFORMANCE watches exist.
                if (!pollUplinkUsage)
                {
                    return new List<Sample>();
                }

                try
                {
                    // The three queries are started before any await so they run concurrently; the
                    // usage and loss/latency wrappers swallow their own errors, while a fault in
                    // the status call or the availability task surfaces at WhenAll.
                    var queryUplinkUsageTask = QueryUplinkUsageAsync(item, logContext, cancellationToken);
                    var queryUplinkStatusesTask =
                        api.GetOrganizationApplianceUplinkStatusesAsync(controller.OrganizationId, logContext,
                            cancellationToken);
                    var queryUplinkLossAndLatencyTask = pollUplinkLossAndLatency
                        ? QueryUplinkLossAndLatencyAsync(item, logContext, cancellationToken)
                        : Task.FromResult(emptyLossAndLatency);

                    await Task.WhenAll(queryUplinkUsageTask, queryUplinkStatusesTask, queryUplinkLossAndLatencyTask,
                        deviceAvailabilities);

                    // Reading Result does not block here because WhenAll has already completed all
                    // four tasks successfully.
                    var uplinkDataList = queryUplinkUsageTask.Result;
                    var uplinkStatuses = queryUplinkStatusesTask.Result;
                    var lossAndLatency = queryUplinkLossAndLatencyTask.Result;
                    var availabilityData = deviceAvailabilities.Result;

                    return CreateSamples(item, availabilityData, uplinkDataList, uplinkStatuses, lossAndLatency);
                }
                catch (OperationCanceledException) when (!item.IsTimedOut)
                {
                    // Cancellation propagates to the caller unless the item itself timed out; a
                    // timed-out item's cancellation falls to the general handler and yields error
                    // samples instead.
                    throw;
                }
                catch (Exception)
                {
                    // Any other failure, such as duplicate keys in CreateSamples, a null uplink
                    // status string or several matching usage rows, replaces the whole result with
                    // blue error samples.
                    return CreateErrorSamples(item);
                }
            }
            finally
            {
                log.DebugFormat("{0}: End producing uplink samples", logContext);
            }

        }

        #endregion

        private IEnumerable<Sample> CreateSamples(PollItem<Controller> item,
            IReadOnlyDictionary<string, Api.v1.Dto.DeviceAvailabilityDto> deviceAvailabilities,
            IEnumerable<UplinkUsageByNetworkDto> uplinkDataList,
            IEnumerable<OrganizationDeviceUplinkDto> uplinkStatuses,
            IReadOnlyDictionary<(string Serial, string Uplink, string IP), UplinkLossAndLatencyDto> uplinkLossAndLatency)
        {
            var controller = item.Target;
            // ToDictionary throws on a repeated network id or serial; that exception reaches the
            // handler in PollAsync and turns the poll into error samples.
            var uplinksByNetwork = uplinkDataList
                .ToDictionary(usage => usage.NetworkId, usage => usage);
            // Builds a map from serial to interface to status with case-insensitive interface
            // lookup, so a watch ApiId of "WAN1" finds an entry reported as "wan1".
            var uplinkStatusesByDevice = uplinkStatuses
                .ToDictionary(status => status.Serial, status => (IReadOnlyDictionary<string, DeviceUplinkDto>)
                    status.Uplinks
                        .Distinct(uplinkStatusComparer)
                        .ToDictionary(uplink => uplink.Interface, uplink => uplink, StringComparer.OrdinalIgnoreCase));

            var samples = new List<Sample>();
            // Each device contributes its state samples and, regardless of its availability, its
            // loss/latency samples.
            foreach (var device in controller.Children.OfType<Device>())
            {
                var deviceSamples = CreateUplinkSamples(item, device, deviceAvailabilities, uplinksByNetwork, uplinkStatusesByDevice);
                samples.AddRange(deviceSamples);
                var performanceTestSamples = CreateUplinkPerformanceTestSamples(device, uplinkLossAndLatency);
                samples.AddRange(performanceTestSamples);
            }
            return samples;
        }

        private IEnumerable<Sample> CreateUplinkSamples(PollItem<Controller> item, Device device, IReadOnlyDictionary<string, DeviceAvailabilityDto> deviceAvailabilities, IReadOnlyDictionary<string, UplinkUsageByNetworkDto> uplinkData, IReadOnlyDictionary<string, IReadOnlyDictionary<string, DeviceUplinkDto>> uplinkStatuses)
        {
            var samples = new List<Sample>();
            var uplinkWatches = device.Watches.OfType(WatchType.UPLINK).ToArray();
            var deviceMoiIsSampleAvailable = deviceAvailabilities.IsDeviceUp(device.Id);

            // when device or uplink are unavailable - generate down samples for SDWS page handling, ticket ref: D-2286;
            if (!deviceMoiIsSampleAvailable)
            {
                var downSamples = uplinkWatches
                    .Select(watch => SampleBuilder.ForUplink(item.SampleDate, watch.Id)
                        .Graph
                            .RedBlip()
                            .Create());
                samples.AddRange(downSamples);
                return samples;
            }
            // A serial missing from the status response is not an error; its watches become maroon
            // samples through the empty map.
            if (!uplinkStatuses.TryGetValue(device.Id, out var deviceUplinkStatuses))
            {
                deviceUplinkStatuses = emptyUplinkStatuses;
            }

            // AP's cannot be tracked through organization NetworkId's, but their corresponding usage uplink statistics
            // are indirectly included through the AP. Mapping via the AP Location segment and network id's. 
            uplinkData.TryGetValue(device.Location.Id, out var usageData);

            // When the location has no usage entry, usageData stays null and the per-watch method
            // reports zero bytes and zero utilisation rather than failing.
            samples.AddRange(uplinkWatches.Select(watch => CreateUplinkSamples(item, device, watch, usageData, deviceUplinkStatuses)));
            return samples;
        }

        private static IEnumerable<Sample> CreateUplinkPerformanceTestSamples(Device device, IReadOnlyDictionary<(string Serial, string Uplink, string IP), UplinkLossAndLatencyDto> uplinkLossAndLatency)
        {
            var samples = new List<Sample>();
            // An empty map covers both a skipped query and a failed one, so no watch is inspected.
            if (uplinkLossAndLatency.Count == 0)
            {
                return samples;
            }
            foreach (var watch in device.Watches.OfType(WatchType.UPLINKPERFORMANCE).ToList())
            {
                // Watches whose ApiId does not parse into an uplink and an IP are skipped without
                // a sample.
                if (!ModelMapper.TryParseUplinkPerformanceTestApiId(watch.ApiId, out var uplink, out var ip))
                {
                    continue;
                }

                // The key order must match the (Serial, Uplink, IP) tuple built in
                // QueryUplinkLossAndLatencyAsync; tuple lookup uses the default string equality,
                // so case must match exactly.
                var key = (device.Id, uplink, ip);
                if (uplinkLossAndLatency.TryGetValue(key, out var dto) && dto.TimeSeries != null)
                {
                    // Each time-series point becomes one sample at its minute-rounded timestamp; a
                    // missing loss or latency is recorded as 0 and jitter is always 0.
                    var precisionSamples = dto.TimeSeries.Select(data =>
                        SampleBuilder.ForPrecisionSample(Round(data.Timestamp), watch.Id)
                            .WithPacketLossPercentage(data.LossPercent ?? 0)
                            .WithLatency(data.LatencyMilliseconds ?? 0)
                            .WithJitter(0f)
                            .WhenSampleCollected()
                            .Create());
                    samples.AddRange(precisionSamples);
                }
            }
            // Keeps the first sample for each watch and rounded minute; for example, points at
            // 10:15:10 and 10:15:20 both round to 10:15:00 and only the first survives.
            return samples.Distinct(performanceTestComparer);
        }

        private Sample CreateUplinkSamples(PollItem<Controller> item, IIdentifiable device, Watch watch,
            UplinkUsageByNetworkDto uplinkData, IReadOnlyDictionary<string, DeviceUplinkDto> uplinkStatuses)
        {
            // The status lookup uses the watch ApiId as the interface name; without a status the
            // watch gets a maroon sample and usage is not read.
            if (uplinkStatuses.TryGetValue(watch.ApiId, out var uplinkStatus))
            {
                var blipColor = ToUplinkBlipColor(uplinkStatus.Status);
                // SingleOrDefault picks the usage row for this interface and serial, skipping rows
                // with no traffic; more than one matching row throws, which PollAsync turns into
                // error samples, and no row means bytes and utilisation of 0.
                var usage = uplinkData?.ByUplink
                    .SingleOrDefault(up => up.Name == watch.ApiId
                                           && up.SerialNumber == device.Id
                                           && (up.Sent > 0 || up.Received > 0));
                // The poll interval is the time base for utilisation, measured against the watch's
                // configured down and up speeds, which are 0 when unset.
                var period = item.Interval;
                var state = SampleBuilder.ForUplink(item.SampleDate, watch.Id)
                        .WithBytesInOut(
                            (ulong?)usage?.Received ?? 0,
                            (ulong?)usage?.Sent ?? 0)

                        .WithUtilizationIn(
                            (ulong?)usage?.Received ?? 0,
                            period,
                            watch.Speed.Down ?? 0)

                        .WithUtilizationOut(
                            (ulong?)usage?.Sent ?? 0,
                            period,
                            watch.Speed.Up ?? 0)
                        .Graph
                        .BlipColor(blipColor)
                        .Create();
                return state;
            }
            return SampleBuilder.ForUplink(item.SampleDate, watch.Id)
                .Graph
                    .MaroonBlip()
                    .Create();
        }

        #region Private API Request methods

        /// <summary>
        /// Errors become an empty list, so a usage failure degrades to zero-traffic samples rather
        /// than failing the poll; if the token was cancelled, ThrowIfCancellationRequested raises a
        /// cancellation instead.
        /// </summary>
        private async Task<IList<UplinkUsageByNetworkDto>> QueryUplinkUsageAsync(PollItem<Controller> item,
            LogContext logContext,
            CancellationToken cancellationToken)
        {
            try
            {
                return await api.GetOrganizationApplianceUplinksUsageByNetworkAsync(item.Target.OrganizationId, logContext,
                    cancellationToken);

            }
            catch (Exception e)
            {
                cancellationToken.ThrowIfCancellationRequested();
                log.DebugFormat("Failed to get uplink usage: '{0}' '{1}'", item.Target.Name, e.Message);
                return new List<UplinkUsageByNetworkDto>();
            }
        }

        private async Task<IReadOnlyDictionary<(string Serial, string Uplink, string IP), UplinkLossAndLatencyDto>>
            QueryUplinkLossAndLatencyAsync(PollItem<Controller> item, LogContext logContext,
            CancellationToken cancellationToken)
        {
            try
            {
                // Requests loss/latency over Poller.PollInterval; a duplicate (serial, uplink, IP)
                // in the response makes ToDictionary throw inside the try, so it is logged and an
                // empty map is returned.
                var uplinkLossAndLatency =
                    await api.GetOrganizationDevicesUplinksLossAndLatencyAsync(
                        item.Target.OrganizationId, Poller.PollInterval, logContext,
                        cancellationToken);

                return uplinkLossAndLatency.ToDictionary(
                    dto => (dto.Serial, dto.Uplink, dto.IP),
                    dto => dto);
            }
            catch (Exception e)
            {
                cancellationToken.ThrowIfCancellationRequested();
                log.DebugFormat("Failed to get uplink loss and latency: '{0}' '{1}'", item.Target.Name, e.Message);
                return new Dictionary<(string Serial, string Uplink, string IP), UplinkLossAndLatencyDto>();
            }
        }
        #endregion

        #region Private utility

        /// <summary>
        /// Rounds to the nearest minute with halves going up: one minute is 600,000,000 ticks, so
        /// adding 300,000,001 and integer-dividing turns 10:15:29 into 10:15:00 and 10:15:30 into
        /// 10:16:00; the Kind is kept.
        /// </summary>
        private static DateTime Round(DateTime date)
        {
            var interval = TimeSpan.FromMinutes(1);
            return new DateTime(((date.Ticks + interval.Ticks / 2 + 1) / interval.Ticks) * interval.Ticks,
                date.Kind);
        }

        /// <summary>
        /// Maps the reported status ignoring surrounding spaces and case, and unknown values are
        /// logged and treated as Down; a null status throws here and ends in error samples through
        /// PollAsync.
        /// </summary>
        private UplinkBlipColor ToUplinkBlipColor(string state)
        {
            const string unknownState = "Unrecognised uplink state {0}, parsing as Down";
            // https://developer.cisco.com/meraki/api-v1/get-organization-appliance-uplink-statuses/#response_fields
            state = state.Trim().ToLower();
            switch (state)
            {
                case "active":
                case "ready":
                    return UplinkBlipColor.Up;
                case "failed":
                case "connecting":
                    return UplinkBlipColor.Alarm;
                case "disabled":
                case "not connected":
                    return UplinkBlipColor.Down;
                default:
                    log.WarnFormat(unknownState, state);
                    return UplinkBlipColor.Down;
            }
        }
        #endregion
    }
}

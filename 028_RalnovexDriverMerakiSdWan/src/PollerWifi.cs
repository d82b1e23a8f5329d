/*
 * Polls the wireless access points under a controller and turns each WAP watch into one sample.
 * PollAsync starts the organization-wide channel utilization query, and the client count query
 * when it is enabled, once per poll. It hands those same tasks to one CreateSamplesAsync call per
 * watch, and each call also awaits the caller's availability task and queries usage history for
 * its own device. Each watch task adds one sample to a shared ConcurrentBag: unreachable, down or
 * full data. Failures become samples rather than exceptions, except cancellation while the poll
 * item has not timed out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;
using log4net;
using WirelessBand = Ralnovex.Driver.Samples.WirelessBand;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public class PollerWifi : IPollerWifi
    {
        private readonly IMerakiApi api;
        private readonly ILog log;

        public PollerWifi(IMerakiApi api, ILog log)
        {
            this.api = api ?? throw new global::System.ArgumentNullException(nameof(api));
            this.log = log ?? throw new global::System.ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Used when the whole poll fails: one unreachable sample for every WAP watch, stamped with
        /// the poll's sample date; a controller without WAP watches yields an empty list.
        /// </summary>
        public IEnumerable<Sample> CreateErrorSamples(PollItem<Controller> item)
        {
            var samples =
                item.Target.Children.Watches
                    .Where(watch => watch.Type == WatchType.Wap)
                    .Select(watch =>
                                SampleBuilder.ForWap(item.SampleDate, watch.Id)
                                             .WhenUnreachable()
                                             .Create())
                    .ToList();

            log.DebugFormat(
                "Producing {0} Wireless poll error samples(s) for \t[PollingId:{1}]\t[Name:{2}]\t[ApiId:{3}]",
                samples.Count,
                item.PollItemId,
                item.Target.Name,
                item.Target.Id);

            return samples;
        }

        public async Task<IEnumerable<Sample>> PollAsync(PollItem<Controller> item,
                                                         LogContext logContext,
                                                         Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities,
                                                         CancellationToken cancellationToken)
        {
            if (item == null) throw new global::System.ArgumentNullException(nameof(item));
            if (logContext == null) throw new global::System.ArgumentNullException(nameof(logContext));
            if (deviceAvailabilities == null) throw new global::System.ArgumentNullException(nameof(deviceAvailabilities));

            var controller = item.Target;
            // Read once per poll and passed to every watch, so all samples in one poll follow the
            // same include and exclude choices.
            var options = new PollingOptions(controller);
            var context = CreateLoggingContext(logContext, options);
            try
            {
                log.DebugFormat("{0}: Start producing WAP samples", logContext);

                // A concurrent bag because the watch tasks run at the same time and each adds its
                // own sample; the order of the returned samples is not defined.
                var samples = new ConcurrentBag<WapSample>();

                var watches = DeviceExtensionMethods.Watches(controller.Children, WatchType.Wap)
                    .ToList();

                // Both organization-wide queries start before any watch task, so all watches await
                // the same two requests instead of one request per device. With client counts
                // excluded, the shared completed task with an empty dictionary is used, so every
                // watch gets a count of 0.
                var utilization = QueryOrganizationChannelUtilizationAsync(item, context, cancellationToken);
                var clientCounts = options.IncludeClientCount
                    ? QueryOrganizationClientCountsAsync(controller.OrganizationId, context, cancellationToken)
                    : Empty.ClientCountsTask;

                log.DebugFormat("{0}: Start looping over WAP watches. Watch Count: {1}", context, watches.Count);
                // Select is lazy, so the CreateSamplesAsync calls only start when Task.WhenAll
                // enumerates the sequence, after the next log line.
                var tasks = watches.Select(watch => CreateSamplesAsync(item, options, watch, deviceAvailabilities, utilization, clientCounts, samples, context, cancellationToken));

                log.DebugFormat("{0}: End looping over WAP watches. Now waiting for tasks to complete.", context);

                await Task.WhenAll(tasks);

                log.DebugFormat("{0}: WAP watch tasks have completed.", context);

                return samples;
            }
            catch (OperationCanceledException) when (!item.IsTimedOut)
            {
                throw;
            }
            catch (global::System.Exception e)
            {
                log.WarnFormat("{0}: Fail in WAP polling. Exception: {1}", context, e);
                return CreateErrorSamples(item);
            }
            finally
            {
                log.DebugFormat("{0}: End producing WAP samples", logContext);
            }
        }

        /// <summary>
        /// Turns the usage rates into totals for the interval by multiplying each direction by the
        /// whole seconds, so a Received value of 1000 over 300 seconds gives 300000. The ulong cast
        /// drops the fraction, so 90.5 seconds counts as 90. Missing rates count as 0, and the
        /// result is zeros when traffic is excluded or no usage row came back.
        /// </summary>
        private static (ulong, ulong) CalculateTraffic(PollingOptions options,
                                                       WirelessUsageHistoryDto usage,
                                                       global::System.TimeSpan interval)
        {
            if (!options.IncludeTraffic || usage == null)
                return (0, 0);

            var traffic = Traffic.FromKB(usage.ReceivedKbps ?? 0, usage.SentKbps ?? 0);
            var seconds = interval.TotalSeconds;
            return (traffic.Received * (ulong) seconds, traffic.Sent * (ulong) seconds);
        }

        private static void CreateDownSample(Watch watch,
                                             PollItem<Controller> item,
                                             ConcurrentBag<WapSample> samples)
        {
            var downSample =
                SampleBuilder.ForWap(item.SampleDate, watch.Id)
                             .WhenOperationallyDown()
                             .Create();

            samples.Add(downSample);
        }

        /// <summary>
        /// Builds the one sample for a watch: unreachable if the availability task fails, down if
        /// the device is missing, has no network id or is not up, and otherwise a data sample.
        /// </summary>
        private async Task CreateSamplesAsync(PollItem<Controller> item,
                                              PollingOptions options,
                                              Watch watch,
                                              Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities,
                                              Task<IList<WirelessChannelUtilization>> utilizationTask,
                                              Task<IReadOnlyDictionary<string, int>> clientCountsTask,
                                              ConcurrentBag<WapSample> samples,
                                              LogContext logContext,
                                              CancellationToken cancellationToken)
        {
            try
            {
                var context = CreateLoggingContext(logContext, watch);
                DeviceAvailabilityDto availability;
                try
                {
                    // Every watch awaits the same availability task, so if it faults each watch
                    // records an unreachable sample and the poll itself still succeeds.
                    var availabilities = await deviceAvailabilities;
                    availabilities.TryGetValue(watch.ApiId, out availability);
                }
                catch (global::System.Exception)
                {
                    CreateUnreachableSample(watch, item, samples);
                    return;
                }

                // A serial missing from the dictionary leaves availability null, so networkId is
                // null and the short-circuit skips IsDeviceUp; the device is reported down.
                var networkId = availability?.Network?.Id;
                if (string.IsNullOrWhiteSpace(networkId) || !availability.IsDeviceUp())
                {
                    CreateDownSample(watch, item, samples);
                    return;
                }

                var bytesInOutTask =
                    QueryNetworkWirelessUsageHistoryAsync(options, networkId, watch.ApiId,
                                                          item.Interval, context, cancellationToken);
                // Awaiting all three first means the Result reads below do not block. The shared
                // tasks turn their own errors into empty data, so they only fault here on
                // cancellation.
                await Task.WhenAll(clientCountsTask, bytesInOutTask, utilizationTask);

                var clientCounts = clientCountsTask.Result;
                var data = bytesInOutTask.Result;
                var utilization = utilizationTask.Result;

                // A device absent from the counts, or every device when counts are excluded, gets
                // 0.
                var count = clientCounts.TryGetValue(watch.ApiId, out var value) ? value : 0;
                var (inBytes, outBytes) = CalculateTraffic(options, data.FirstOrDefault(), item.Interval);
                // If more than one entry has this serial, SingleOrDefault throws and the catch
                // below reports the watch down; no entry gives the empty band list.
                var channelUtilization = utilization.SingleOrDefault(s => s.Serial == watch.ApiId);

                var sample =
                    SampleBuilder.ForWap(item.SampleDate, watch.Id)
                                 .WithClientCount(count)
                                 .WithBytesInOut(inBytes, outBytes)
                                 .WithUtilization(channelUtilization?.ByBand.Select(band =>
                                                                                        (ToWirelessBand(band.Band),
                                                                                         band.Wifi.Percentage))
                                                  ?? Empty.UtilizationByBand)
                                 .Create();
                samples.Add(sample);
            }
            catch (OperationCanceledException) when (!item.IsTimedOut)
            {
                throw;
            }
            catch (global::System.Exception e)
            {
                log.WarnFormat("{0}: Failed to get data for watch. Exception: {1}", logContext, e);
                CreateDownSample(watch, item, samples);
            }
        }

        private static void CreateUnreachableSample(Watch watch,
                                                    PollItem<Controller> item,
                                                    ConcurrentBag<WapSample> samples)
        {
            var sample =
                SampleBuilder.ForWap(item.SampleDate, watch.Id)
                             .WhenUnreachable()
                             .Create();

            samples.Add(sample);
        }

        /// <summary>
        /// Cloned so the keys added here appear only in this poll's WAP log lines, not in the
        /// caller's context.
        /// </summary>
        private static LogContext CreateLoggingContext(LogContext logContext, PollingOptions options)
        {
            var context = logContext.Clone();

            context.Add("Querying", "WAP");
            context.Add(nameof(options.IncludeClientCount), options.IncludeClientCount);
            context.Add(nameof(options.IncludeTraffic), options.IncludeTraffic);

            return context;
        }

        /// <summary>
        /// Per-watch clone that adds the watch id, so each watch's log lines and API calls can be
        /// told apart.
        /// </summary>
        private static LogContext CreateLoggingContext(LogContext logContext, Watch watch)
        {
            var context = logContext.Clone();

            context.Add("WatchId", watch.Id);

            return context;
        }

        /// <summary>
        /// Cancellation always propagates here, whatever the timeout state; any other error is
        /// logged and an empty list is returned, so watches get no band utilization instead of
        /// failing.
        /// </summary>
        private async Task<IList<WirelessChannelUtilization>> QueryOrganizationChannelUtilizationAsync(
            PollItem<Controller> item, LogContext logContext, CancellationToken cancellationToken)
        {
            try
            {
                var controller = item.Target;
                return await api.GetOrganizationWirelessDevicesChannelUtilizationByDeviceAsync(
                    controller.OrganizationId, item.Interval, logContext, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (global::System.Exception e)
            {
                log.WarnFormat("{0}: Failed to query channel utilization: {1}", logContext, e);
                return Empty.ChannelUtilization;
            }
        }

        private async Task<IReadOnlyDictionary<string, int>> QueryOrganizationClientCountsAsync(string organizationId,
            LogContext logContext, CancellationToken cancellationToken)
        {
            try
            {
                var list = await api.GetOrganizationWirelessClientsOverviewByDeviceAsync(organizationId, logContext,
                    cancellationToken);

                // Maps each serial to its online client count, using 0 when the counts or the
                // status breakdown are missing. A repeated serial makes ToDictionary throw, and
                // the catch then returns empty counts for all devices.
                return list.ToDictionary(ap => ap.Serial, ap => ap.Counts?.ByStatus?.Online ?? 0);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (global::System.Exception e)
            {
                log.WarnFormat("{0}: Failed to query client count. {1}", logContext, e);
                return Empty.ClientCounts;
            }
        }

        private async Task<IList<WirelessUsageHistoryDto>> QueryNetworkWirelessUsageHistoryAsync(
            PollingOptions options, string networkId, string deviceId, global::System.TimeSpan period,
            LogContext logContext, CancellationToken cancellationToken)
        {
            try
            {
                // With traffic excluded no request is made, and the empty history makes
                // CalculateTraffic return zeros.
                if (!options.IncludeTraffic)
                    return Empty.UsageHistory;

                return await api.GetNetworkWirelessUsageHistoryAsync(networkId, deviceId, period, logContext, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (global::System.Exception e)
            {
                log.WarnFormat("{0}: Failed to query wireless usage history. {1}", logContext, e);
                return Empty.UsageHistory;
            }
        }

        /// <summary>
        /// Any other label, including null, matches no case and becomes Unknown.
        /// </summary>
        private static WirelessBand ToWirelessBand(string band)
        {
            switch (band)
            {
                case "2.4":
                    return WirelessBand.Band2_4GHz;
                case "5":
                    return WirelessBand.Band5GHz;
                case "6":
                    return WirelessBand.Band6GHz;
            }

            return WirelessBand.Unknown;
        }

        /// <summary>
        /// Shared empty results reused across all polls; the List-backed ones are mutable, so code
        /// that receives them must not add to them.
        /// </summary>
        private static class Empty
        {
            internal static readonly List<WirelessChannelUtilization> ChannelUtilization = new List<WirelessChannelUtilization>();
            internal static readonly IReadOnlyDictionary<string, int> ClientCounts = new Dictionary<string, int>();
            internal static readonly Task<IReadOnlyDictionary<string, int>> ClientCountsTask = Task.FromResult(ClientCounts);
            internal static readonly IList<WirelessUsageHistoryDto> UsageHistory = new List<WirelessUsageHistoryDto>();
            internal static readonly IReadOnlyList<(WirelessBand band, double percent)> UtilizationByBand = new List<(WirelessBand band, double percent)>();
        }

        /// <summary>
        /// Inverts the controller's exclude flags, so a controller with neither flag set gets both
        /// client counts and traffic.
        /// </summary>
        private sealed class PollingOptions
        {
            internal PollingOptions(Controller controller)
            {
                IncludeClientCount = !controller.ExcludeWifiClientCount;
                IncludeTraffic = !controller.ExcludeWifiTraffic;
            }

            internal bool IncludeTraffic { get; }
            internal bool IncludeClientCount { get; }
        }
    }
}

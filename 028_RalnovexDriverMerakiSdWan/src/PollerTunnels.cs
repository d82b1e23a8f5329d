/*
 * Turns the organization's Meraki VPN status and VPN statistics into tunnel and tunnel MOS samples
 * for the devices under a polled controller. PollAsync fetches both data sets at the same time,
 * indexes statuses by device serial and statistics by network id, and passes both maps to two
 * producers: one for tunnel reachability and traffic watches, one for MOS watches. A failure while
 * fetching or producing, including a timeout of the poll item, replaces the whole result with the
 * tunnel error samples from CreateErrorSamples. A cancellation that is not a timeout is rethrown.
 * Between calls the class holds only the injected API client and logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Policies;
using Ralnovex.Driver.Samples;
using log4net;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public sealed class PollerTunnels : IPollerTunnels
    {
        private readonly IMerakiApi api;
        private readonly ILog log;

        /// <summary>
        /// Both dependencies are required; a null one throws ArgumentNullException here instead of
        /// failing at the first poll.
        /// </summary>
        public PollerTunnels(
            IMerakiApi api,
            ILog log)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Builds one maroon-blip sample (flag false) for each tunnel-type watch under the
        /// controller's children, stamped with the poll's SampleDate. MOS watches get no error
        /// sample. A null item throws.
        /// </summary>
        public IEnumerable<Sample> CreateErrorSamples(PollItem<Controller> item)
        {
            if (item is null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // ToList materializes the samples so the count that is logged matches the list that is
            // returned.
            var samples = item.Target.Children.Watches.Where(watch => watch.Type == WatchType.Tunnel)
                .Select(watch => SampleBuilder.ForTunnel(item.SampleDate, watch.Id).Graph.MaroonBlip(false).Create()).ToList();

            log.DebugFormat("Producing {0} tunnel poll error samples(s) for \t[PollingId:{1}]\t[Name:{2}]\t[ApiId:{3}]", item.PollItemId, samples.Count, item.Target.Name, item.Target.Id);

            return samples;
        }

        /// <summary>
        /// Returns an empty list when no device has tunnel or MOS watches. Otherwise it returns
        /// tunnel samples followed by MOS samples, or the tunnel error samples if anything fails.
        /// </summary>
        public async Task<IEnumerable<Sample>> PollAsync(PollItem<Controller> item, LogContext logContext, CancellationToken cancellationToken)
        {
            if (item is null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (logContext is null)
            {
                throw new ArgumentNullException(nameof(logContext));
            }

            try
            {
                log.DebugFormat("{0}: Start producing tunnel samples", logContext);

                var controller = item.Target;
                // With no tunnel or tunnel MOS watch on any device, no API calls are made and an
                // empty result is returned.
                var devices = controller.Children.OfType<Device>().ToList();
                if (!devices.Watches(WatchType.Tunnel).Any() && !devices.Watches(WatchType.TunnelMos).Any())
                {
                    return new List<Sample>();
                }

                try
                {
                    // Both requests are started before either is awaited, so they run concurrently
                    // and share the caller's cancellation token.
                    var tunnelStatusesTask = api.GetOrganizationApplianceVpnStatusesAsync(controller.OrganizationId, logContext, cancellationToken);
                    var tunnelStatisticsTask = api.GetOrganizationApplianceVpnStatsAsync(controller.OrganizationId, logContext, cancellationToken);

                    // If either request faults or is cancelled, WhenAll rethrows and control moves
                    // to the catch clauses below.
                    await Task.WhenAll(tunnelStatusesTask, tunnelStatisticsTask);

                    // ToDictionary throws on a duplicate key, for example two statuses with the
                    // same DeviceSerial, and the generic catch then turns this into error samples.
                    // The producers look statuses up by device.Id, so a device's Id must equal its
                    // serial to match.
                    var statuses = tunnelStatusesTask.Result.ToDictionary(status => status.DeviceSerial);
                    var statistics = tunnelStatisticsTask.Result.ToDictionary(statistic => statistic.NetworkId);

                    var tunnelSamples = ProduceTunnelSamples(item, logContext, statuses, statistics);
                    var mosSamples = ProduceTunnelMosSamples(item, logContext, statuses, statistics);

                    return tunnelSamples.Concat(mosSamples);
                }
                catch (OperationCanceledException) when (!item.IsTimedOut)
                {
                    throw;
                }
                catch (Exception)
                {
                    return CreateErrorSamples(item);
                }
            }
            finally
            {
                // Runs on every path, including the early empty return, the rethrow and the error
                // fallback.
                log.DebugFormat("{0}: End producing tunnel samples", logContext);
            }
        }

        /// <summary>
        /// For each device, each Tunnel watch whose ApiId parses into source and destination
        /// networks gets at most one sample. Reachability of the destination peer chooses the blip,
        /// and byte counts are added when the source network's statistics list that peer.
        /// </summary>
        private IEnumerable<Sample> ProduceTunnelSamples(PollItem<Controller> item, LogContext logContext, IReadOnlyDictionary<string, TunnelStatusDto> statuses, IReadOnlyDictionary<string, TunnelStatsDto> statistics)
        {
            var controller = item.Target;

            var samples = new List<Sample>();
            foreach (var device in controller.Children.OfType<Device>())
            {
                var localSamples = new List<Sample>();
                var watches = device.Watches.Where(watch => watch.Type == WatchType.Tunnel).ToArray();
                // When the device has no status entry, each of its tunnel watches gets a maroon
                // sample, the batch is logged, and the device is skipped.
                if (!statuses.TryGetValue(device.Id, out var status))
                {
                    var tunnelFailSamples = watches.Select(watch => SampleBuilder.ForTunnel(item.SampleDate, watch.Id).Graph.MaroonBlip(false).Create()).ToList();
                    samples.AddRange(tunnelFailSamples);
                    tunnelFailSamples.Log(logContext, "{2} Tunnels producing {0} Tunnel {1}\t[Name:{3}]\t[ApiId:{4}]\t[watches:{5}]", device, watches,
                        log);
                    continue;
                }
                foreach (var watch in watches)
                {
                    // A watch whose ApiId does not parse produces no sample and no log entry.
                    if (!ModelMapper.TryParseTunnelApiId(watch.ApiId, out var source, out var destination))
                    {
                        continue;
                    }

                    // Missing statistics for the source network are logged and leave that watch
                    // without any sample.
                    if (!statistics.TryGetValue(source, out var statistic))
                    {
                        LogError(logContext, "{1}: Cannot get tunnel statistics for Meraki\t[NetworkId:{0}]\t[Name:{2}]\t[ApiId:{3}]\t[watches:{4}]", source,
                            device, watches);
                        continue;
                    }

                    // A reachable destination peer gives NoBlip, and any other reachability value
                    // gives RedBlip.
                    if (status.TryGetDestinationPeer(destination, out var destinationPeer))
                    {
                        var tunnelOk = destinationPeer.Reachability == TunnelReachability.Reachable;

                        if (statistic.TryGetSourcePeer(destination, out var sourcePeer))
                        {
                            // A missing UsageSummary yields 0. For example, ReceivedInBytes of
                            // 5000 gives bytesIn 5000, and a null summary gives 0.
                            var bytesIn = (ulong?)sourcePeer.UsageSummary?.ReceivedInBytes ?? 0;
                            var bytesOut = (ulong?)sourcePeer.UsageSummary?.SentInBytes ?? 0;

                            var tunnelSample = tunnelOk
                                ? SampleBuilder.ForTunnel(item.SampleDate, watch.Id).WithBytesInOut(bytesIn, bytesOut).Graph.NoBlip()
                                    .Create()
                                : SampleBuilder.ForTunnel(item.SampleDate, watch.Id).WithBytesInOut(bytesIn, bytesOut).Graph.RedBlip()
                                    .Create();

                            localSamples.Add(tunnelSample);
                        }
                        else
                        {
                            // The peer is absent from the source statistics, so the same blip is
                            // sent without byte counts.
                            var tunnelSample = tunnelOk
                                ? SampleBuilder.ForTunnel(item.SampleDate, watch.Id).Graph.NoBlip().Create()
                                : SampleBuilder.ForTunnel(item.SampleDate, watch.Id).Graph.RedBlip().Create();

                            localSamples.Add(tunnelSample);
                        }
                    }
                    else
                    {
                        // The destination peer is not in the device status, so the tunnel is
                        // reported with a maroon blip.
                        var tunnelSample = SampleBuilder.ForTunnel(item.SampleDate, watch.Id).Graph.MaroonBlip(false).Create();
                        localSamples.Add(tunnelSample);
                    }
                }

                samples.AddRange(localSamples);
                localSamples.Log(logContext, "{2} Tunnels producing {0} Tunnel {1}\t[Name:{3}]\t[ApiId:{4}]\t[watches:{5}]", device, watches, log);
            }

            return samples;
        }

        /// <summary>
        /// For each device, each TunnelMos watch whose ApiId parses into a source network, sender
        /// uplink, destination network and receiver uplink gets one MOS sample. A sample is made
        /// only if the destination is a known peer and the statistics hold all four summaries for
        /// that uplink pair.
        /// </summary>
        private IEnumerable<Sample> ProduceTunnelMosSamples(PollItem<Controller> item, LogContext logContext,
            IReadOnlyDictionary<string, TunnelStatusDto> statuses, IReadOnlyDictionary<string, TunnelStatsDto> statistics)
        {
            var controller = item.Target;

            var samples = new List<Sample>();
            foreach (var device in controller.Children.OfType<Device>())
            {
                var localSamples = new List<Sample>();
                var watches = device.Watches.Where(watch => watch.Type == WatchType.TunnelMos).ToArray();
                // Unlike the tunnel producer, a device without a status entry gets no samples at
                // all here. It is only logged.
                if (!statuses.TryGetValue(device.Id, out var status))
                {
                    LogError(logContext, "{1}: Cannot get device statistics for Meraki\t[NetworkId:{0}]\t[Name:{2}]\t[ApiId:{3}]\t[watches:{4}]", device.Id,
                        device, watches);
                    continue;
                }

                foreach (var watch in watches)
                {
                    if (!ModelMapper.TryParsePerformanceMosApiId(watch.ApiId, out var linkSourceId, out var linkFrom, out var networkTo, out var linkTo))
                    {
                        continue;
                    }

                    if (!statistics.TryGetValue(linkSourceId, out var statistic))
                    {
                        LogError(logContext, "{1}: Cannot get MOS statistics for Meraki\t[NetworkId:{0}]\t[Name:{2}]\t[ApiId:{3}]\t[watches:{4}]", linkSourceId, device,
                            watches);
                        continue;
                    }

                    // A destination network unknown to the device status produces no sample and is
                    // not logged.
                    if (status.TryGetDestinationPeer(networkTo, out _))
                    {
                        // SingleOrDefault throws if two peers share the network id, and PollAsync
                        // then returns only the tunnel error samples.
                        var peer = statistic.MerakiVpnPeers?.SingleOrDefault(peer => peer.NetworkId == networkTo);
                        if (peer is null)
                        {
                            LogError(logContext, "{1}: Cannot get tunnel statistics for Meraki\t[NetworkId:{0}]\t[Name:{2}]\t[ApiId:{3}]\t[watches:{4}]", linkSourceId,
                                device, watches);
                            continue;
                        }

                        var latencyIntervals = peer.LatencySummary?.SingleOrDefault(summary => summary.SenderUplink == linkFrom && summary.ReceiverUplink == linkTo);
                        var lossIntervals = peer.LossPercentageSummary?.SingleOrDefault(summary => summary.SenderUplink == linkFrom && summary.ReceiverUplink == linkTo);
                        var mosIntervals = peer.MosSummary?.SingleOrDefault(summary => summary.SenderUplink == linkFrom && summary.ReceiverUplink == linkTo);
                        var jitterIntervals = peer.JitterSummary?.SingleOrDefault(summary => summary.SenderUplink == linkFrom && summary.ReceiverUplink == linkTo);

                        // If any of the four summaries is missing for the uplink pair, the watch
                        // is skipped silently.
                        if (latencyIntervals is { } && lossIntervals is { } && mosIntervals is { } && jitterIntervals is { })
                        {
                            // Loss is passed on a scale of 1000. An average loss of 2.5 percent
                            // gives 1000 - 25 = 975, and 0.37 percent gives 996.3, which is
                            // truncated to 996. The int casts for jitter and latency likewise drop
                            // any fractional part.
                            var mosSample =
                                SampleBuilder.ForMosSample(item.SampleDate, watch.Id)
                                    .WithJitter((int)jitterIntervals.AvgJitter)
                                    .WithLatency((int)latencyIntervals.AvgLatencyMs, (int)latencyIntervals.MaxLatencyMs, (int)latencyIntervals.MinLatencyMs)
                                    .WithPacketLossPercentage(1000, (int)(1000 - (lossIntervals.AvgLossPercentage) * 10.0))
                                    .WithMos((decimal)mosIntervals.AvgMOS)
                                    .WhenSampleCollected()
                                    .Create();
                            localSamples.Add(mosSample);
                        }
                    }
                }

                samples.AddRange(localSamples);
                localSamples.Log(logContext, "{2}: Producing {0} MOS {1}\t[Name:{3}]\t[ApiId:{4}]\t[watches:{5}]", device, watches, log);
            }

            return samples;
        }

        /// <summary>
        /// Fills the format's placeholders in this order: {0} the id, {1} the log context, {2} the
        /// device name, {3} the device id, {4} the watch ids joined by commas. It writes through
        /// DebugFormat like the other messages.
        /// </summary>
        private void LogError(LogContext logContext, string message, string id, Device device, Watch[] watches)
        {
            log.DebugFormat(message, id, logContext, device.Name, device.Id, string.Join(",", watches.Select(w => w.Id.ToString()).ToArray()));
        }
    }
}

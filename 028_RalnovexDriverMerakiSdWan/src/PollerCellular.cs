/*
 * Turns a Meraki controller poll into samples for its cellular gateways. PollAsync fetches the
 * organization's cellular uplink statuses while awaiting a caller-supplied availability task, then
 * CreateSamples walks each cellular gateway and builds either an "up" or a "down" sample set from
 * the current availability map. For a gateway that is up, each cellular-uplink watch gets a blip
 * colour combined from all of that gateway's uplink states. Each cellular watch gets the provider,
 * the network type and rounded signal readings for the uplink whose interface key matches the
 * watch. The map given to the constructor is used only to mark uplink samples as back online, and
 * any failure other than cancellation falls back to error samples.
 */
using Ralnovex.Common.Annotations;
using JetBrains.Annotations;
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Samples;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Meraki.SdWan
{
    /// <inheritdoc cref="IPollerCellular"/>
    [AutomapInterface]
    public sealed class PollerCellular : IPollerCellular
    {
        private readonly IMerakiApi api;
        /// <summary>
        /// May be null; CreateDeviceUpSamples then treats every gateway as not having been offline.
        /// </summary>
        private readonly IReadOnlyDictionary<string, DeviceAvailabilityDto> lastDeviceAvailabilities;
        private readonly ILog log;

        /// <exception cref="ArgumentNullException"><paramref name="api"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="log"/> is <see langword="null"/>.</exception>
        public PollerCellular([NotNull] IMerakiApi api, [NotNull] IReadOnlyDictionary<string, DeviceAvailabilityDto> lastDeviceAvailabilities, [NotNull] ILog log)
        {
            if (api == null)
                throw new ArgumentNullException(nameof(api));
            if (log == null)
                throw new ArgumentNullException(nameof(log));

            this.api = api;
            this.log = log;
            // Stored without a null check, unlike api and log.
            this.lastDeviceAvailabilities = lastDeviceAvailabilities;
        }

        /// <inheritdoc cref="IPollerCellular.CreateErrorSamples"/>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <see langword="null"/>.</exception>
        public IEnumerable<Sample> CreateErrorSamples([NotNull] PollItem<Controller> item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // Only Cellular watches reached through item.Target.Children.Watches get error
            // samples; CellularUplink watches get none here. ToList runs the query once, so the
            // logged count matches the returned list.
            List<CellularSample> samples = item.Target.Children.Watches.Where(watch => watch.Type == WatchType.Cellular)
                                                                       .Select(watch => SampleBuilder.ForCellularSample(item.SampleDate, watch.Id).WhenPollingFails().Create())
                                                                       .ToList();

            log.DebugFormat("Producing {0} Cellular poll error samples(s) for \t[PollingId:{1}]\t[Name:{2}]\t[ApiId:{3}]", samples.Count, item.PollItemId, item.Target.Name, item.Target.Id);
            return samples;
        }

        /// <inheritdoc cref="IPollerCellular.PollAsync"/>
        public async Task<IEnumerable<Sample>> PollAsync(PollItem<Controller> item, LogContext logContext, Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities, CancellationToken cancellationToken)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (logContext == null)
                throw new ArgumentNullException(nameof(logContext));
            if (deviceAvailabilities == null)
                throw new ArgumentNullException(nameof(deviceAvailabilities));

            try
            {
                log.DebugFormat("{0}: Start producing cellular samples", logContext);
                Controller controller = item.Target;

                // A controller with no cellular gateway returns nothing, without calling the API
                // or awaiting the availability task.
                if (!controller.Children.OfType<CellularGateway>().ToList().Any())
                    return Enumerable.Empty<Sample>();

                try
                {
                    // The request starts before the await so it runs alongside the availability
                    // task. WhenAll rethrows if either task fails, which lands in the catch blocks
                    // below.
                    Task<IList<CellularGatewayStatusDto>> statusesTask = api.GetOrganizationCellularGatewayUplinkStatusesAsync(controller.OrganizationId, logContext, cancellationToken);
                    await Task.WhenAll(statusesTask, deviceAvailabilities);
                    
                    // Statuses are keyed by Serial but looked up later by device.Id, so a
                    // gateway's Id must equal its serial. A duplicate serial makes ToDictionary
                    // throw, which the general catch turns into error samples.
                    Dictionary<string, CellularGatewayStatusDto> statuses = statusesTask.Result.ToDictionary(status => status.Serial);
                    IReadOnlyDictionary<string, DeviceAvailabilityDto> availabilities = deviceAvailabilities.Result;

                    return CreateSamples(item, availabilities, statuses, logContext);
                }
                catch (OperationCanceledException) when (!item.IsTimedOut)
                {
                    // Cancellation propagates only when the item has not timed out. A cancellation
                    // after a timeout falls through to the next catch and yields error samples.
                    throw;
                }
                catch (Exception)
                {
                    // Any other failure, including one thrown while building samples, replaces the
                    // whole result with poll-error samples rather than partial results.
                    return CreateErrorSamples(item);
                }
            }
            finally
            {
                // Runs on every exit path, including the early empty return and rethrown
                // cancellations.
                log.DebugFormat("{0}: End producing cellular samples", logContext);
            }
        }

        /// <summary>
        /// Checks run in this order. A missing gateway status or no uplink matching watch.ApiId
        /// gives "uplink gone". Neither RSRP nor RSRQ parsing gives "no signal". Otherwise a full
        /// sample is built, in which one of the two readings may still be null.
        /// </summary>
        private Sample CreateCellularSample(Watch watch, CellularGateway device, DateTime sampleDate, IReadOnlyDictionary<string, CellularGatewayStatusDto> statuses)
        {
            if (!statuses.TryGetValue(device.Id, out CellularGatewayStatusDto status))
                return SampleBuilder.ForCellularSample(sampleDate, watch.Id).WhenUplinkGone().Create();

            // Find returns the first uplink whose interface key equals the watch's ApiId, or null.
            CellularUplinkDto uplink = status.Uplinks.Find(uplinkDto => uplinkDto.Interface.GetInterfaceKey() == watch.ApiId);
            if (uplink == null)
                return SampleBuilder.ForCellularSample(sampleDate, watch.Id).WhenUplinkGone().Create();

            // A null SignalStat passes null, which ToSignalQuality maps to null.
            int? rsrp = ToSignalQuality(uplink.SignalStat?.Rsrp);
            int? rsrq = ToSignalQuality(uplink.SignalStat?.Rsrq);

            if (!rsrp.HasValue && !rsrq.HasValue)
                return SampleBuilder.ForCellularSample(sampleDate, watch.Id).WhenNoSignal().Create();

            string network = uplink.Provider;
            NetworkType networkType = ToNetworkType(uplink.ConnectionType);

            return SampleBuilder.ForCellularSample(sampleDate, watch.Id).WithNetwork(network)
                                                                        .WithNetworkType(networkType)
                                                                        .WithRsrp(rsrp)
                                                                        .WithRsrq(rsrq)
                                                                        .Create();
        }

        /// <summary>
        /// Builds the uplink sample for a gateway that is currently up. A missing status gives a
        /// maroon blip. Otherwise the colour reflects every uplink of the gateway, not one matched
        /// to the watch.
        /// </summary>
        private Sample CreateCellularUplinkSample(Watch watch, CellularGateway device, DateTime sampleDate, IReadOnlyDictionary<string, CellularGatewayStatusDto> statuses, bool wasOffline)
        {
            if (!statuses.TryGetValue(device.Id, out CellularGatewayStatusDto status))
                return SampleBuilder.ForUplink(sampleDate, watch.Id).Graph.MaroonBlip().Create();

            List<UplinkBlipColor> uplinkColors = status.Uplinks.Select(uplink => ToUplinkBlipColor(uplink.Status)).ToList();
            // Green wins over RoseMadder, which wins over Burgundy. For example, uplinks "failed"
            // and "ready" map to RoseMadder and Green, so the result is Green. An empty uplink
            // list gives Burgundy.
            UplinkBlipColor blipColor = uplinkColors.Any(color => color == UplinkBlipColor.Green) ? UplinkBlipColor.Green
                                      : uplinkColors.Any(color => color == UplinkBlipColor.RoseMadder) ? UplinkBlipColor.RoseMadder
                                      : UplinkBlipColor.Burgundy;

            // The back-online marker is added only when the gateway was down according to the
            // constructor's map.
            return wasOffline ? SampleBuilder.ForUplink(sampleDate, watch.Id).WhenDeviceBackOnline().Graph.BlipColor(blipColor).Create()
                              : SampleBuilder.ForUplink(sampleDate, watch.Id).Graph.BlipColor(blipColor).Create();
        }

        /// <summary>
        /// Builds samples for a gateway that is currently down, without looking at statuses:
        /// mustard blips for uplink watches and "device gone" for cellular watches.
        /// </summary>
        private IEnumerable<Sample> CreateDeviceDownSamples(IReadOnlyList<Watch> cellularUplinkWatches, IReadOnlyList<Watch> cellularWatches, CellularGateway device, DateTime sampleDate, LogContext logContext)
        {
            // OfType<Sample> types the list as Sample and drops any null results.
            List<Sample> uplinkSamples = cellularUplinkWatches.Select(watch => SampleBuilder.ForUplink(sampleDate, watch.Id).Graph.MustardBlip().Create()).OfType<Sample>().ToList();
            List<Sample> cellularSamples = cellularWatches.Select(watch => SampleBuilder.ForCellularSample(sampleDate, watch.Id).WhenDeviceGone().Create()).OfType<Sample>().ToList();

            LogSamples(uplinkSamples, cellularUplinkWatches, cellularSamples, cellularWatches, device, logContext);

            return uplinkSamples.Concat(cellularSamples);
        }

        private IEnumerable<Sample> CreateDeviceUpSamples(IReadOnlyList<Watch> cellularUplinkWatches, IReadOnlyList<Watch> cellularWatches, CellularGateway device, DateTime sampleDate, IReadOnlyDictionary<string, CellularGatewayStatusDto> statuses, LogContext logContext)
        {
            // True only when the constructor's map exists and IsDeviceUp reports false for this
            // gateway.
            bool wasOffline = lastDeviceAvailabilities != null && !lastDeviceAvailabilities.IsDeviceUp(device.Id);

            List<Sample> uplinkSamples = cellularUplinkWatches.Select(watch => CreateCellularUplinkSample(watch, device, sampleDate, statuses, wasOffline)).ToList();
            List<Sample> cellularSamples = cellularWatches.Select(watch => CreateCellularSample(watch, device, sampleDate, statuses)).ToList();

            LogSamples(uplinkSamples, cellularUplinkWatches, cellularSamples, cellularWatches, device, logContext);

            return uplinkSamples.Concat(cellularSamples);
        }

        private IEnumerable<Sample> CreateSamples(PollItem<Controller> item, IReadOnlyDictionary<string, DeviceAvailabilityDto> deviceAvailabilities, IReadOnlyDictionary<string, CellularGatewayStatusDto> statuses, LogContext logContext)
        {
            Controller controller = item.Target;
            DateTime sampleDate = item.SampleDate;

            // Uses the same Children filter as PollAsync, so the gateway list here is never empty.
            List<CellularGateway> cellularGateways = controller.Children.OfType<CellularGateway>().ToList();

            List<Sample> samples = new List<Sample>();
            foreach (CellularGateway gateway in cellularGateways)
            {
                // Materialized once so that the sample builders and LogSamples see the same
                // watches.
                Watch[] cellularUplinkWatches = gateway.Watches.OfType(WatchType.CellularUplink).ToArray();
                Watch[] cellularWatches = gateway.Watches.OfType(WatchType.Cellular).ToArray();
                // The current availability map, not the constructor's map, decides between the up
                // and down paths.
                IEnumerable<Sample> items = deviceAvailabilities.IsDeviceUp(gateway.Id) ? CreateDeviceUpSamples(cellularUplinkWatches, cellularWatches, gateway, sampleDate, statuses, logContext)
                                                                                        : CreateDeviceDownSamples(cellularUplinkWatches, cellularWatches, gateway, sampleDate, logContext);
                samples.AddRange(items);
            }

            return samples;
        }

        private void LogSamples(IEnumerable<Sample> cellularUplinkSamples, IEnumerable<Watch> cellularUplinkWatches, IEnumerable<Sample> cellularSamples, IEnumerable<Watch> cellularWatches, CellularGateway device, LogContext logContext)
        {
            // Writes separate log entries for uplink and cellular samples, each with its own watch
            // list.
            cellularUplinkSamples.Log(logContext, "{2}: Producing {0} Cellular Uplink {1}\t[Name:{3}]\t[ApiId:{4}]\t[watches:{5}]", device, cellularUplinkWatches, log);
            cellularSamples.Log(logContext, "{2}: Producing {0} Cellular {1}\t[Name:{3}]\t[ApiId:{4}]\t[watches:{5}]", device, cellularWatches, log);
        }

        private NetworkType ToNetworkType(string networkType)
        {
            // Null maps to Unknown silently, while unrecognized text also logs a warning.
            if (networkType == null)
                return NetworkType.Unknown;

            // Trimmed and lowercased, so " LTE " matches "lte".
            switch (networkType.Trim().ToLower())
            {
                case "none": return NetworkType.None;
                case "gprs": return NetworkType.Gprs;
                case "gsm": return NetworkType.Gsm;
                case "edge": return NetworkType.Edge;
                case "cdma": return NetworkType.Cdma;
                case "wcdma": return NetworkType.Wcdma;
                case "hspa": return NetworkType.Hspa;
                case "hsdpa": return NetworkType.Hsdpa;
                case "hsupa": return NetworkType.Hsupa;
                // "hspaplus" maps to Hspap.
                case "hspaplus": return NetworkType.Hspap;
                case "lte": return NetworkType.Lte;
                case "amps": return NetworkType.Amps;
                case "hdr": return NetworkType.Hdr;
                case "wlan": return NetworkType.Wlan;
                default:
                    log.WarnFormat("Unknown wireless network type: {0}", networkType);
                    return NetworkType.Unknown;
            }
        }

        /// <summary>
        /// Null, empty or unparsable text gives null; otherwise the rounded value, for example
        /// "-95.4" gives -95 and "1,000" gives 1000.
        /// </summary>
        private static int? ToSignalQuality(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            // This parse uses the invariant culture, so the decimal separator does not depend on the
            // host's settings.
            if (!double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double doubleValue))
                return null;

            // Math.Round without a mode rounds halves to even: -10.5 gives -10, and -11.5 gives
            // -12.
            return (int)(Math.Round(doubleValue));
        }

        private UplinkBlipColor ToUplinkBlipColor(string status)
        {
            // A null status throws here, and PollAsync's general catch then turns the whole poll
            // into error samples.
            status = status.Trim().ToLower();
            switch (status)
            {
                case "active":
                case "ready":
                    return UplinkBlipColor.Green;

                // Transitional and failed states share the middle colour, which in
                // ToUplinkBlipColor's callers ranks between Green and Burgundy.
                case "failed":
                case "connecting":
                    return UplinkBlipColor.RoseMadder;

                case "disabled":
                case "not connected":
                    return UplinkBlipColor.Burgundy;

                default:
                    // Logs the trimmed, lowercased form, and unknown states are treated like
                    // disabled ones.
                    log.WarnFormat("Unrecognised uplink state {0}, parsing as Down", status);
                    return UplinkBlipColor.Burgundy;
            }
        }
    }
}

/*
 * Produces device status samples for ControllerIsUp watches on a controller's camera and sensor
 * children, using a shared bulk availability query. PollAsync returns nothing when no such watch
 * exists. It returns nothing on cancellation and unreachable samples for every watch when the
 * query fails. Otherwise it builds one sample per watch. Each sample depends on whether the
 * device's serial is present, whether it is up, and whether it is alerting.
 */
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Samples;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public sealed class PollerBasicMonitoring : IPollerBasicMonitoring
    {
        /// <summary>
        /// Shared empty result, returned instead of allocating a new list on each early exit.
        /// </summary>
        private static readonly IReadOnlyList<Sample> noSamples = new List<Sample>();

        private readonly ILog log;

        public PollerBasicMonitoring(ILog log)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Every ControllerIsUp watch on the controller's camera and sensor children gets an
        /// unreachable sample.
        /// </summary>
        public IEnumerable<Sample> CreateErrorSamples(PollItem<Controller> item)
        {
            var watches  = CamerasAndSensors(item.Target).Watches(WatchType.ControllerIsUp).ToList();

            var results = new List<Sample>();

            foreach (var watch in watches)
            {
                var sample = SampleBuilder
                    .ForDeviceStatus(item.SampleDate, watch.Id)
                    .WhenUnreachable()
                    .Create();

                results.Add(sample);
            }

            log.DebugFormat("Producing {0} device status poll error sample(s) for '{1} ({2})'", results.Count, item.Target.Name, item.Target.Id);

            return results;
        }

        /// <summary>
        /// Cameras come first, then sensors. Both are cast to IDevice so the Watches extension can
        /// be applied to the combined list.
        /// </summary>
        private static List<IDevice> CamerasAndSensors(Controller controller)
        {
            return controller.Children.OfType<Camera>()
                             .Cast<IDevice>()
                             .Concat(controller.Children.OfType<Sensor>()
                             .Cast<IDevice>())
                             .ToList();
        }

        public async Task<IEnumerable<Sample>> PollAsync(PollItem<Controller> item, LogContext logContext, Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities, CancellationToken cancellationToken)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (logContext == null) throw new ArgumentNullException(nameof(logContext));
            if (deviceAvailabilities == null) throw new ArgumentNullException(nameof(deviceAvailabilities));

            var controller = item.Target;
            try
            {
                log.DebugFormat("{0}: Start producing Device Status samples", logContext);

                var devices = CamerasAndSensors(controller);
                var watches = devices.Watches(WatchType.ControllerIsUp).ToList();

                // Returning here happens before the availability task is awaited, so a failed
                // query is neither logged nor turned into error samples by this poller.
                var shouldPollDeviceStatus = watches.Count > 0;

                if (!shouldPollDeviceStatus)
                {
                    return noSamples;
                }

                // Cloned so the extra "Querying" entry stays out of the caller's context, which
                // other pollers share.
                var deviceStatusContextData = logContext.Clone();
                deviceStatusContextData.Add("Querying", "Device Status Devices");

                IReadOnlyDictionary<string, DeviceAvailabilityDto> availabilities;

                try
                {
                    availabilities = await deviceAvailabilities;

                    log.DebugFormat("{0}: Finished Bulk Querying Device Status data", logContext);
                }
                catch (OperationCanceledException)
                {
                    log.WarnFormat("{0}: OperationCanceled producing Device Status samples", deviceStatusContextData);

                    return noSamples;
                }
                catch (Exception error)
                {
                    log.ErrorFormat("{0}: Error producing Device Status samples: {1}", deviceStatusContextData, error);

                    // Error samples here come from CreateErrorSamples, so they cover the
                    // ControllerIsUp watches on the controller's cameras and sensors.
                    return CreateErrorSamples(item);
                }

                var results = watches.Select(watch => CreateSample(item, watch, logContext, availabilities)).ToList();

                log.InfoFormat("{0}: Produced {1} Device Status sample(s) for [{2}]", deviceStatusContextData, results.Count, string.Join(",", results.Select(x => x.WatchId)));

                return results;
            }
            finally
            {
                // Runs on every exit path, including the early returns and the error returns.
                log.DebugFormat("{0}: End producing Device Status samples", logContext);
            }
        }

        /// <summary>
        /// Lookup uses the watch's ApiId as the serial key. A device absent from the response is
        /// reported unreachable rather than down.
        /// </summary>
        private Sample CreateSample(PollItem<Controller> item, Watch watch, LogContext logContext, IReadOnlyDictionary<string, DeviceAvailabilityDto> deviceAvailabilities)
        {
            if (!deviceAvailabilities.ContainsKey(watch.ApiId))
            {
                var errorLogContext = logContext.Clone();
                errorLogContext.Add("DeviceStatus", new { watch.Id });

                log.WarnFormat("{0}:No IoT Device in API response ", errorLogContext);

                return SampleBuilder
                    .ForDeviceStatus(item.SampleDate, watch.Id)
                    .WhenUnreachable()
                    .Create();
            }

            var builder = SampleBuilder.ForDeviceStatus(item.SampleDate, watch.Id);

            // A device that is down gets only an operationally-down sample, and the alerting check
            // is skipped. A device that is up and alerting is reported up with a Degraded health
            // issue attached.
            if (!deviceAvailabilities.IsDeviceUp(watch.ApiId))
            {
                return builder.WhenOperationallyDown()
                              .Create();
            }
            else
            {
                if (deviceAvailabilities.IsDeviceAlerting(watch.ApiId))
                {
                    builder = builder.WithHealthIssue(HealthIssue.Degraded);
                }

                return builder.WhenDeviceIsUp()
                              .Create();
            }
        }
    }
}

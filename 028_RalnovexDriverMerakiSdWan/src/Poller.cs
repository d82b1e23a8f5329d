/*
 * Polls one controller's devices on each cycle. It starts a single bulk device-availability query
 * for the product types being watched. It hands that same pending task to per-type pollers for
 * uplinks, wifi, switches, cellular gateways, and cameras and sensors, while tunnels are polled
 * without it. Each per-type poller publishes its own samples as it finishes. Once all have
 * finished, the controller's own up or down samples are published. The last successful
 * availability dictionary is cached on the instance, so a missed poll can still build cellular
 * gateway error samples from it.
 */
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Samples;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Meraki.SdWan
{

    public sealed class Poller : Samples.Poller<Controller>
    {
        public static readonly TimeSpan PollInterval = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Treats two availability entries as equal when their serials match ignoring case, so
        /// duplicates can be dropped before the results are keyed by serial.
        /// </summary>
        private static readonly GenericEqualityComparer<DeviceAvailabilityDto> deviceStatusComparer = new GenericEqualityComparer<DeviceAvailabilityDto>(
            (a, b) => string.Equals(a.Serial, b.Serial, StringComparison.OrdinalIgnoreCase)
        );

        private readonly IMerakiApi api;

        /// <summary>
        /// Created once per poller and passed to every switch poller built from the factory, so
        /// whatever it holds carries over from one poll cycle to the next.
        /// </summary>
        private readonly StabilityMetricCache stabilityMetricCache;

        /// <summary>
        /// Starts empty and is replaced only when an availability query succeeds, so after a
        /// failure it still holds the previous cycle's result.
        /// </summary>
        private IReadOnlyDictionary<string, DeviceAvailabilityDto> lastDeviceAvailabilities = new Dictionary<string, DeviceAvailabilityDto>();
        private readonly IPollerFactory pollerFactory;

        private readonly WatchCollection controllerWatches;

        public Poller(IMerakiApi api, string name, int maxTasks, BlockingCollection<PollItem<Controller>> queue, IPollerFactory pollerFactory, WatchCollection controllerWatches) : base(name, maxTasks, queue)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            this.pollerFactory = pollerFactory ?? throw new ArgumentNullException(nameof(pollerFactory));
            this.controllerWatches = controllerWatches ?? throw new ArgumentNullException(nameof(controllerWatches));

            // The cache is built here rather than injected, so its lifetime matches this poller
            // instance.
            stabilityMetricCache = new StabilityMetricCache();
        }

        protected override async Task OnPollAsync(PollItem<Controller> item, System.Threading.CancellationToken cancellationToken)
        {
            var controller = item.Target;

            var appliances = controller.Children.OfType<Device>().ToList();
            var switches = controller.Children.OfType<Switch>().ToList();
            var wirelessAccessPoints = controller.Children.OfType<WirelessAccessPoint>().ToList();
            var cellularGateways = controller.Children.OfType<CellularGateway>().ToList();
            var cameras = controller.Children.OfType<Camera>().ToList();
            var sensors = controller.Children.OfType<Sensor>().ToList();

            // Uplink, tunnel and switch polling run only when a matching watch exists, but wifi,
            // cellular, camera and sensor polling run whenever such a child exists at all.
            var shouldPollUplink = appliances.Watches(WatchType.UplinkStateWatch).Any();
            var shouldPollTunnels = appliances.Watches(WatchType.TunnelWatch).Any();
            var shouldPollSwitches = switches.Watches(WatchType.UplinkStateWatch).Any();
            var shouldPollWifi = wirelessAccessPoints.Any();
            var shouldPollCellularGateways = cellularGateways.Any();
            var shouldPollCameras = cameras.Any();
            var shouldPollSensors = sensors.Any();

            var logContext = new LogContext
            {
                { "PollItemId", item.PollItemId },
                { "ControllerName", controller.Name },
                { "Organization", controller.OrganizationName }
            };

            // When nothing is polled, no controller-up samples are produced either.
            if (!shouldPollUplink && !shouldPollTunnels && !shouldPollSwitches && !shouldPollWifi && !shouldPollCellularGateways && !shouldPollCameras && !shouldPollSensors)
            {
                log.DebugFormat("{0}: Skipping Polling as there are no uplink, tunnel, cellular gateways, device status or switch watches", logContext);

                return;
            }

            // Starting the query once and sharing the task means a single API call serves every
            // per-type poller that needs availabilities; tunnel polling does not wait on it.
            var deviceAvailabilitiesTask = QueryDeviceAvailabilitiesAsync(controller.OrganizationId, logContext, shouldPollUplink, shouldPollSwitches, shouldPollWifi, shouldPollCellularGateways, shouldPollCameras, shouldPollSensors, cancellationToken);

            var uplinkPolling = shouldPollUplink ? PollUplinksAsync(item, logContext, deviceAvailabilitiesTask, cancellationToken) : Task.CompletedTask;

            var wifiPolling = shouldPollWifi ? PollWifiAsync(item, logContext, deviceAvailabilitiesTask, cancellationToken) : Task.CompletedTask;

            var switchPolling = shouldPollSwitches ? PollSwitchesAsync(item, logContext, deviceAvailabilitiesTask, cancellationToken) : Task.CompletedTask;

            var tunnelPolling = shouldPollTunnels ? PollTunnelsAsync(item, logContext, cancellationToken) : Task.CompletedTask;

            // The cellular poller is created synchronously here, before the await below replaces
            // lastDeviceAvailabilities, so it receives the previous cycle's dictionary (empty on
            // the first poll) alongside the fresh task.
            var cellularPolling = shouldPollCellularGateways ? PollCellularGatewaysAsync(item, logContext, deviceAvailabilitiesTask, cancellationToken) : Task.CompletedTask;
            var deviceStatusPolling = shouldPollCameras || shouldPollSensors ? PollDeviceStatusAsync(item, logContext, deviceAvailabilitiesTask, cancellationToken) : Task.CompletedTask;

            try
            {
                // Each per-type poller awaits the same task and handles its failure itself; the
                // exception is swallowed here only to keep the cached dictionary unchanged.
                lastDeviceAvailabilities = await deviceAvailabilitiesTask;
            }
            catch
            {
                log.DebugFormat("{0}: Unable to cache last device availabilities", logContext);
            }

            // The task has finished by this point, so a faulted or cancelled query marks the
            // controller as down. For example, an API exception leaves the status Faulted, so
            // controllerIsUp is false.
            var controllerIsUp = deviceAvailabilitiesTask.Status == TaskStatus.RanToCompletion;

            // The samples are built now but published only after all per-type polling completes,
            // so controller status is emitted last.
            var samples = CreateControllerSamples(item.SampleDate, controllerIsUp);

            // Await polling for all polling types in parallel
            await Task.WhenAll(uplinkPolling, wifiPolling, switchPolling, tunnelPolling, cellularPolling, deviceStatusPolling);

            OnSamplesCollected(samples);
        }

        /// <summary>
        /// Maps every ControllerIsUp watch supplied at construction to one sample, either
        /// operationally down or device up, with no other outcome.
        /// </summary>
        private List<DeviceStatusSample> CreateControllerSamples(DateTime time, bool controllerIsUp)
        {
            if (!controllerIsUp)
                return controllerWatches
                    .Where(watch => watch.Type == WatchType.ControllerIsUp)
                    .Select(watch => SampleBuilder.ForDeviceStatus(time, watch.Id)
                                                  .WhenOperationallyDown()
                                                  .Create())
                    .ToList();

            return controllerWatches
                .Where(watch => watch.Type == WatchType.ControllerIsUp)
                .Select(watch => SampleBuilder.ForDeviceStatus(time, watch.Id)
                                              .WhenDeviceIsUp()
                                              .Create())
                .ToList();
        }

        /// <summary>
        /// On a missed poll, each per-type poller builds its own error samples, and each set is
        /// published separately. The cellular poller receives the last successful availability
        /// dictionary.
        /// </summary>
        protected override Task OnPollMissedAsync(PollItem<Controller> item, System.Threading.CancellationToken cancellationToken)
        {
            var cellularGatewayErrorSamples = pollerFactory
                .CreateCellularGateways(lastDeviceAvailabilities, log)
                .CreateErrorSamples(item);
            OnSamplesCollected(cellularGatewayErrorSamples);

            var switchErrorSamples = pollerFactory
                .CreateSwitches(log, stabilityMetricCache)
                .CreateErrorSamples(item);
            OnSamplesCollected(switchErrorSamples);

            var tunnelErrorSamples = pollerFactory
                .CreateTunnels(log)
                .CreateErrorSamples(item);
            OnSamplesCollected(tunnelErrorSamples);

            var uplinkErrorSamples = pollerFactory
                .CreateUplinks(log)
                .CreateErrorSamples(item);
            OnSamplesCollected(uplinkErrorSamples);

            var wifiErrorSamples = pollerFactory
                .CreateWifi(log)
                .CreateErrorSamples(item);
            OnSamplesCollected(wifiErrorSamples);

            var deviceStatusErrorSamples = pollerFactory
                .CreateDeviceStatus(log)
                .CreateErrorSamples(item);
            OnSamplesCollected(deviceStatusErrorSamples);

            return Task.CompletedTask;
        }

        protected override Task OnPollTimeoutAsync(PollItem<Controller> item, System.Threading.CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The per-type wrappers below all follow one pattern: create a fresh poller from the
        /// factory, await its samples, and publish them. An exception from PollAsync propagates
        /// into the Task.WhenAll in OnPollAsync.
        /// </summary>
        private async Task PollCellularGatewaysAsync(PollItem<Controller> item, LogContext logContext, Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities, System.Threading.CancellationToken cancellationToken)
        {
            var samples = await pollerFactory
                .CreateCellularGateways(lastDeviceAvailabilities, log)
                .PollAsync(item, logContext, deviceAvailabilities, cancellationToken);

            OnSamplesCollected(samples);
        }

        private async Task PollSwitchesAsync(PollItem<Controller> item, LogContext logContext, Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities, System.Threading.CancellationToken cancellationToken)
        {
            var samples = await pollerFactory
                .CreateSwitches(log, stabilityMetricCache)
                .PollAsync(item, logContext, deviceAvailabilities, cancellationToken);

            OnSamplesCollected(samples);
        }

        private async Task PollTunnelsAsync(PollItem<Controller> item, LogContext logContext, System.Threading.CancellationToken cancellationToken)
        {
            var samples = await pollerFactory
                .CreateTunnels(log)
                .PollAsync(item, logContext, cancellationToken);

            OnSamplesCollected(samples);
        }

        private async Task PollUplinksAsync(PollItem<Controller> item, LogContext logContext, Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities, System.Threading.CancellationToken cancellationToken)
        {
            var samples = await pollerFactory
                .CreateUplinks(log)
                .PollAsync(item, logContext, deviceAvailabilities, cancellationToken);

            OnSamplesCollected(samples);
        }

        private async Task PollWifiAsync(PollItem<Controller> item, LogContext logContext, Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities, System.Threading.CancellationToken cancellationToken)
        {
            var samples = await pollerFactory
                .CreateWifi(log)
                .PollAsync(item, logContext, deviceAvailabilities, cancellationToken);

            OnSamplesCollected(samples);
        }

        private async Task PollDeviceStatusAsync(PollItem<Controller> item, LogContext logContext, Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities, System.Threading.CancellationToken cancellationToken)
        {
            var samples = await pollerFactory
                .CreateDeviceStatus(log)
                .PollAsync(item, logContext, deviceAvailabilities, cancellationToken);

            OnSamplesCollected(samples);
        }

        /// <summary>
        /// Builds the product-type filter from the flags, in a fixed order. For example, uplink and
        /// camera polling give ["appliance", "camera"]. A tunnel-only poll sets no flag, so the
        /// method returns an empty dictionary without calling the API.
        /// </summary>
        private async Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> QueryDeviceAvailabilitiesAsync(string organizationId, LogContext logContext, bool includeAppliances, bool includeSwitches, bool includeWireless, bool includeCellularGateways, bool includeCameras, bool includeSensors, System.Threading.CancellationToken cancellationToken)
        {
            var productTypes = new List<string>();

            if (includeAppliances)
            {
                productTypes.Add("appliance");
            }

            if (includeSwitches)
            {
                productTypes.Add("switch");
            }

            if (includeWireless)
            {
                productTypes.Add("wireless");
            }

            if (includeCellularGateways)
            {
                productTypes.Add("cellularGateway");
            }

            if (includeCameras)
            {
                productTypes.Add("camera");
            }

            if (includeSensors)
            {
                productTypes.Add("sensor");
            }

            // Returning early skips the API call entirely when no availability data is needed.
            if (productTypes.Count == 0)
            {
                return new Dictionary<string, DeviceAvailabilityDto>();
            }

            var deviceStatuses = await api.GetOrganizationDevicesAvailabilitiesAsync(organizationId, productTypes.ToArray(), logContext, cancellationToken);

            // Distinct keeps the first entry for each serial, so ToDictionary, which throws on a
            // repeated key, does not meet two serials that differ only in case. The resulting
            // dictionary also looks serials up ignoring case.
            return deviceStatuses
                .Distinct(deviceStatusComparer)
                .ToDictionary(status => status.Serial, status => status, StringComparer.OrdinalIgnoreCase);
        }
    }
}

/*
 * Keeps a set of watched WiFi controllers in step with configuration from the server, and answers
 * real-time visibility requests. The base handler asks for configuration periodically.
 * BuildConfigurationRequest reports the access point ids currently watched, and ApplyConfiguration
 * hands the returned controllers to the watch manager, carrying over cached access points when a
 * controller comes back without any. Separately, HandleRtvRequest queries one controller through a
 * freshly created driver on a background task and posts either the mapped access points and
 * clients or an error message. Initialize must run first because it creates the watch manager, and
 * Wait and Dispose both shut that manager down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.WiFi.Contracts;
using Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility;
using Ralnovex.Common.Adapters.Net.Http;
using Ralnovex.Common.Utils.Adapters.Threading;
using Ralnovex.Common.Utils.Extensions;

namespace Ralnovex.Agent.Modules.WiFi.Handlers
{
    public class WiFiHandler : ConfiguredAgentHandler<WiFiConfigurationRequest,WiFiConfiguration>
    {
        private readonly WiFiControllerManagerFactory wiFiControllerManagerFactory;
        private readonly IWiFiDriverFactory wiFiDriverFactory;
        private bool disposed;
        /// <summary>
        /// Created in Initialize and set back to null by StopControllers, so it is null before
        /// initialization and after shutdown.
        /// </summary>
        private IWatchManager<WiFiController> controllerManager;

        /// <summary>
        /// Convenience constructor that wires real delay, polling and HTTP implementations. It
        /// builds two separate driver factories: one inside the controller manager factory for
        /// watched controllers, and one kept here for real-time requests.
        /// </summary>
        public WiFiHandler(TimeSpan configurationRequestInterval, bool includeSimulatedData) : this(
            new WiFiControllerManagerFactory(
                new DelayFactory(),
                new DelayFactory(),
                new SamplePoller(),
                new WiFiDriverFactory(includeSimulatedData, new HttpClientFactory())
            ),
            new DelayFactory(),
            configurationRequestInterval,
            new WiFiDriverFactory(includeSimulatedData, new HttpClientFactory())
        )
        {
        }

        public WiFiHandler(
            WiFiControllerManagerFactory wiFiControllerManagerFactory,
            IDelayFactory delayFactory,
            TimeSpan configurationRequestInterval,
            IWiFiDriverFactory wiFiDriverFactory
        )
            : base(delayFactory, configurationRequestInterval)
        {
            if (wiFiControllerManagerFactory == null) throw new ArgumentNullException("wiFiControllerManagerFactory");
            if (wiFiDriverFactory == null) throw new ArgumentNullException("wiFiDriverFactory");
            this.wiFiControllerManagerFactory = wiFiControllerManagerFactory;
            this.wiFiDriverFactory = wiFiDriverFactory;
        }

        public override void Initialize(ModuleContext context)
        {
            // Assigned before base.Initialize runs, so the configuration callbacks, which
            // dereference controllerManager without a null check, find it set.
            controllerManager = wiFiControllerManagerFactory.Create(context);
            base.Initialize(context);
        }

        public override void Wait()
        {
            // The base wait completes first, then the watch manager is shut down; an
            // AggregateException thrown during that shutdown is swallowed.
            base.Wait();
            try
            {
                Log.Debug("Waiting for WiFi handler to shut down.");
                StopControllers();
                Log.Debug("WiFi handler shut down.");
            }
            catch (AggregateException)
            {
                // Ignore because we are exiting.
            }
        }

        [KnownMessageType]
        public void HandleRtvRequest(RtvWiFiControllerRequest request, CancellationToken cancellationToken)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // Validation happens on the caller's thread, so a bad request throws to the caller
            // instead of producing an error response.
            if (request.ConnectionDetails == null || !request.ConnectionDetails.Any())
                throw new InvalidDataException("ConnectionDetails not found");

            // Message is read here on the handling thread and captured, so the background task
            // posts its reply against the value seen at call time.
            var requestMessage = Message;
            // Fire-and-forget: the method returns once the task is queued. Every outcome,
            // including driver construction failures, is reported by posting a response.
            Task.Run(async () =>
            {
                // The timeout clock starts when the task begins running, not when the request
                // arrived.
                using (var timeoutTokenSource = new CancellationTokenSource(request.Timeout))
                {
                    IWiFiDriver driver = null;
                    try
                    {
                        // Only the first connection-details entry is used. A type mismatch here
                        // throws ArgumentException, which lands in the catch and is reported with
                        // the generic error text.
                        driver = wiFiDriverFactory.Create(request.ControllerType, request.ConnectionDetails.First());

                        // link the cancellation token with a timeout on the request
                        using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutTokenSource.Token, cancellationToken))
                        {
                            // Stops before any network call if the caller has already cancelled or
                            // the timeout has already elapsed.
                            linkedTokenSource.Token.ThrowIfCancellationRequested();
                            var waps = await driver.GetAccessPointsAsync(linkedTokenSource.Token);
                            PostRtvWifiControllerSuccessResponse(requestMessage, waps);
                        }
                    }
                    catch (Exception exception)
                    {
                        // The timeout token is passed rather than the linked one, so the error
                        // mapper can tell a timeout apart from caller cancellation.
                        PostRtvWifiControllerErrorResponse(requestMessage, exception, timeoutTokenSource.Token);
                    }
                    finally
                    {
                        // dispose the driver if it's not null and it's disposable
                        using (driver as IDisposable) { }
                    }
                }
            });
        }

        protected override WiFiConfigurationRequest BuildConfigurationRequest()
        {
            // Watched controllers with access point ids [1, 2], [2, none, 3] and a null list give
            // [1, 2, 3]. Null lists are skipped, access points without an id are dropped, and
            // duplicates across controllers collapse, keeping first-seen order.
            var wapIds = controllerManager
                .Watches
                .Select(watch => watch.Value.Configuration.AccessPoints)
                .Where(aps => aps != null)
                .Select(aps => aps.Where(ap => ap.Id.HasValue).Select(ap => ap.Id.Value))
                .Flatten()
                .Distinct()
                .ToList();
            var requestConfiguration = new WiFiConfigurationRequest
            {
                WapIds = wapIds
            };
            // The guard avoids building the joined string when debug logging is off.
            if (Log.IsDebugEnabled)
                Log.DebugFormat("Wap Ids: {0}", string.Join(",", wapIds));
            return requestConfiguration;
        }

        protected override void ApplyConfiguration(WiFiConfiguration configuration, CancellationToken cancellationToken)
        {
            // A controller sent with null AccessPoints reuses the list from the currently watched
            // controller with the same ControllerId, so a response without access points does not
            // clear them. An empty list is kept as sent.
            foreach (var wifiController in configuration.WiFiControllers)
            {
                if (wifiController.AccessPoints == null) // enter logic if aps were null during last config response
                {
                    if (Log.IsDebugEnabled)
                        Log.DebugFormat("Controller {0} has null access points.", wifiController.ControllerId);

                    // find the existing configuration and apply the cached wap settings using the controller id
                    var existingConfiguration = controllerManager.Watches.FirstOrDefault(m => m.Key.ControllerId == wifiController.ControllerId).Key;

                    if (Log.IsDebugEnabled)
                    {
                        if (existingConfiguration == null)
                            Log.DebugFormat("Could not find an existing configuration for the controller.");
                        else
                            Log.DebugFormat("Existing configuration found");
                    }

                    // With no matching watch, the controller keeps null access points and is
                    // passed on as is.
                    if (existingConfiguration != null)
                    {
                        wifiController.AccessPoints = existingConfiguration.AccessPoints;
                        if (Log.IsDebugEnabled)
                            Log.DebugFormat("Existing configuration applied");
                    }
                }
            }
            // All controllers are handed to the watch manager in one call, after every null list
            // has been patched where possible.
            controllerManager.UpdateWatches(configuration.WiFiControllers);
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs before the local flag is checked, so it runs on every call. The
            // local shutdown happens only once, and only when disposing is true.
            base.Dispose(disposing);

            if (!disposed)
            {
                if (disposing)
                {
                    Log.Debug("Disposing WiFi Handler.");
                    StopControllers();
                    Log.Debug("Disposed WiFi Handler.");
                }

                disposed = true;
            }
        }

        private void PostRtvWifiControllerSuccessResponse(IMessageEnvelope requestMessage, IEnumerable<IAccessPoint> accessPoints)
        {
            var response = new RtvWiFiControllerResponse
            {
                AccessPoints = accessPoints.Select(MapToRtvWifiAccessPointClient).ToList()
            };
            Post(requestMessage, response);
        }

        private RtvWirelessAccessPoint MapToRtvWifiAccessPointClient(IAccessPoint accessPoint)
        {
            // Utilisation is read per band, 2.4 GHz and 5 GHz. The client list starts empty, so an
            // access point with no channels reports an empty list rather than null.
            var accesspoint = new RtvWirelessAccessPoint
            {
                Name = accessPoint.Name,
                Location = accessPoint.Location,
                MacAddress = accessPoint.Identifier,
                Model = accessPoint.Model,
                Serial = accessPoint.Serial,
                MaxUtilization2400MHz = accessPoint.GetMaxUtilization(RadioBand.Band2400MHz),
                MaxUtilization5000MHz = accessPoint.GetMaxUtilization(RadioBand.Band5000MHz),
                Clients = new List<RtvWirelessAccessPointClient>()
            };

            if (accessPoint.Channels != null && accessPoint.Channels.Any())
            {
                // Clients are flattened across all channels, and each record is stamped with its
                // channel's number and SSID. For example, a client on channel 36 carries Channel
                // 36 and that channel's Ssid.
                foreach(var channel in accessPoint.Channels)
                {
                    var clients = channel.Clients.Select((client) =>
                    {
                        // Missing values get defaults: empty strings for IP and MAC, 0 for the
                        // signal-to-noise ratio and TimeSpan.Zero for connection time. The MAC is
                        // formatted with the "s" format string.
                        return new RtvWirelessAccessPointClient
                        {
                            BytesReceived = client.Traffic.Received,
                            BytesSent = client.Traffic.Sent,
                            IP = client.IPAddress?.ToString() ?? string.Empty,
                            MacAddress = client.MacAddress?.ToString("s") ?? string.Empty,
                            Channel = channel.Number,
                            SignalNoiseRatio = (int)(client.SignalNoiseRatio ?? 0),
                            Ssid = channel.Ssid,
                            Username = client.Name,
                            ConnectionTime = client.ConnectionTime ?? TimeSpan.Zero,
                        };
                    }).ToList();
                    accesspoint.Clients.AddRange(clients);
                }
            }
            return accesspoint;
        }

        private void PostRtvWifiControllerErrorResponse(IMessageEnvelope requestMessage, Exception exception, CancellationToken timeoutToken)
        {
            var response = new RtvWiFiControllerResponse();

            // TaskCanceledException also matches here because it derives from
            // OperationCanceledException. If both the timeout and the caller's token fired, the
            // timeout message wins, because only the timeout token is checked.
            if (exception is OperationCanceledException)
            {
                if (timeoutToken.IsCancellationRequested)
                {
                    response.Error = "The operation timed out.";
                }
                else
                {
                    response.Error = "The operation was cancelled.";
                }
            }
            else
            {
                // Any other failure, including driver construction errors, gets this fixed text;
                // no exception detail goes into the response.
                response.Error = "There was an error connecting to, or querying the driver.";
            }
            Post(requestMessage, response);
        }

        /// <summary>
        /// The null check and the reset to null let Wait and Dispose both call this without
        /// shutting down or disposing the manager twice. Shutdown runs before Dispose.
        /// </summary>
        private void StopControllers()
        {
            if (controllerManager != null)
            {
                controllerManager.Shutdown();
                controllerManager.Dispose();
                controllerManager = null;
            }
        }
    }
}

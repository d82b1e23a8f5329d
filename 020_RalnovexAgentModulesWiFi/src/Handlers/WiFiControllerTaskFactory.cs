/*
 * For each configured WiFi controller, one driver is built and three loops run on it until the
 * token is cancelled. The first loop discovers access points every poll interval and reports both
 * unknown ones and name changes. The second reports details of the configured access points every
 * few hours. The third polls samples at the first configured access point's interval. Discovered
 * access points are matched to configured ones by comparing the driver's Identifier with the
 * configured MacAddress. Every outgoing message goes through the generic PostAsync, which
 * addresses it to a gateway with a per-type action name and retries when routing fails.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.WiFi.Contracts;
using Ralnovex.Agent.Utils;
using Ralnovex.Common.Utils.Adapters.Threading;
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.WiFi.Handlers
{
    /// <inheritdoc />
    public sealed class WiFiControllerTaskFactory : IWatchFactory<WiFiController>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ModuleContext context;
        private readonly IWiFiDriverFactory controllerFactory;
        private readonly IDelayFactory discoveryDelayFactory;
        private readonly IDelayFactory informationDelayFactory;
        private readonly ISamplePoller samplePoller;
        /// <summary>
        /// Backoff between routing retries in PostAsync; that wait goes through
        /// discoveryDelayFactory even when the samples or information loop is the sender.
        /// </summary>
        private readonly TimeSpan backoffInterval = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Default of four hours between information reports; the constructor replaces it only with
        /// a positive configured setting.
        /// </summary>
        private readonly TimeSpan informationInterval = TimeSpan.FromHours(4.0);

        public WiFiControllerTaskFactory(IWiFiDriverFactory controllerFactory, IDelayFactory discoveryDelayFactory, IDelayFactory informationDelayFactory, ISamplePoller samplePoller, ModuleContext context)
        {
            this.controllerFactory = controllerFactory ?? throw new ArgumentNullException(nameof(controllerFactory));
            this.discoveryDelayFactory = discoveryDelayFactory ?? throw new ArgumentNullException(nameof(discoveryDelayFactory));
            this.informationDelayFactory = informationDelayFactory ?? throw new ArgumentNullException(nameof(informationDelayFactory));
            this.samplePoller = samplePoller ?? throw new ArgumentNullException(nameof(samplePoller));
            this.context = context ?? throw new ArgumentNullException(nameof(context));

            // A zero or negative setting keeps the four-hour default. For example, a setting of 30
            // minutes replaces it, while TimeSpan.Zero leaves four hours.
            if (Properties.Settings.Default.WiFiInformationSendInterval > TimeSpan.Zero)
            {
                informationInterval = Properties.Settings.Default.WiFiInformationSendInterval;
            }
        }


        /// <summary>
        /// The three loops start at once and share the single driver made here, so the driver may
        /// be called from more than one loop at the same time. WhenAll finishes only after every
        /// loop has ended. After cancellation each loop throws from ThrowIfCancellationRequested,
        /// so the combined task ends as cancelled.
        /// </summary>
        public Task Create(WiFiController configuration, CancellationToken cancellationToken)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            IWiFiDriver wifiController = this.controllerFactory.Create(configuration.ControllerType, configuration.ConnectionDetails);

            Task discoveryTask = this.DiscoverAsync(wifiController, configuration, cancellationToken);
            Task informationTask = this.PollInformationAsync(wifiController, configuration, cancellationToken);
            Task pollSamplesTask = this.PollSamplesAsync(wifiController, configuration, cancellationToken);

            return Task.WhenAll(discoveryTask, informationTask, pollSamplesTask);
        }

        /// <summary>
        /// Discovery runs at once on entry and then once per PollInterval. Driver failures and
        /// timeouts are logged and the loop continues, so only cancellation of the outer token ends
        /// it.
        /// </summary>
        private async Task DiscoverAsync(IWiFiDriver wifiController, WiFiController configuration, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                log.InfoFormat("Discovering access points for '{0}'", configuration.ControllerName);
                // The linked token fires on whichever comes first: the caller's cancellation or a
                // timeout equal to PollInterval.
                using (CancellationTokenSource timeoutTokenSource = new CancellationTokenSource(configuration.PollInterval))
                using (CancellationTokenSource queryToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token))
                {
                    try
                    {
                        var accessPoints = await this.DiscoverAccessPointsAsync(configuration.ControllerId, wifiController, queryToken.Token);
                        // The sends take the outer token rather than the query token, so the
                        // PollInterval timeout limits only the driver call. New access points are
                        // posted before name updates.
                        await this.SendNewAccessPointsAsync(configuration, accessPoints, cancellationToken);
                        await this.SendAccessPointsUpdatesAsync(configuration, accessPoints, cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        // Checking the outer token tells a shutdown apart from a query that hit
                        // the PollInterval timeout.
                        log.Debug(cancellationToken.IsCancellationRequested ? "Discovery of access points cancelled" : "Discovery of access points timed out.");
                    }
                    catch (Exception exception)
                    {
                        log.ErrorFormat("There was an error discovering access points / name changes.\nController: {1}\n: {0}", exception, configuration);
                    }
                    finally
                    {
                        log.InfoFormat("Discovering access points for '{0}' finished", configuration.ControllerName);
                    }
                    // The delay sits outside the try, so anything it throws is not caught and
                    // leaves the loop.
                    await this.discoveryDelayFactory.CreateDelay(configuration.PollInterval, cancellationToken);
                }
            }
                    
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Unlike discovery, this loop waits before its first query. With the default interval, the
        /// first information message goes out four hours after start.
        /// </summary>
        private async Task PollInformationAsync(IWiFiDriver wifiController, WiFiController configuration, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await this.informationDelayFactory.CreateDelay(this.informationInterval, cancellationToken);
                log.InfoFormat("Getting device information for '{0}'", configuration.ControllerName);
                // The query timeout here is the controller's PollInterval, not
                // informationInterval.
                using (CancellationTokenSource timeoutTokenSource = new CancellationTokenSource(configuration.PollInterval))
                using (CancellationTokenSource queryToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token))
                {

                    try
                    {

                        var accessPoints = await this.DiscoverAccessPointsAsync(configuration.ControllerId, wifiController, queryToken.Token);

                        // All matched access points are sent, whether or not anything about them
                        // changed.
                        await this.SendAccessPointsInformationAsync(configuration, accessPoints, cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        log.Debug(cancellationToken.IsCancellationRequested ? "Information polling cancelled" : "Information polling timed out.");
                    }
                    catch (Exception exception)
                    {
                        log.ErrorFormat("There was an error querying access points for updates.\nController: {1}\n: {0}", exception, configuration);
                    }
                    finally
                    {
                        log.InfoFormat("Getting device information for '{0}' finished", configuration.ControllerName);
                    }
                }
            }
            
            cancellationToken.ThrowIfCancellationRequested();
        }


        /// <summary>
        /// Returning early completes this task normally, so Create's combined task then waits only
        /// on the discovery and information loops.
        /// </summary>
        private async Task PollSamplesAsync(IWiFiDriver wifiController, WiFiController configuration, CancellationToken cancellationToken)
        {
            if (configuration.AccessPoints == null || !configuration.AccessPoints.Any())
            {
                return;   // can't get stats if we have no access points defined
            }

            // Only the first configured access point's PollInterval is used; the other entries'
            // intervals have no effect here.
            TimeSpan interval = configuration.AccessPoints.First().PollInterval;
            // One builder serves the whole loop and is also handed to the uncontactable-sample
            // path.
            var sampleBuilder = new WiFiSampleBuilder();
            while (!cancellationToken.IsCancellationRequested)
            {
                DateTime requestDateTime = DateTime.UtcNow;
                // The samplePoller decides how long to wait and returns the timestamp that every
                // sample from this round carries.
                DateTime pollDateTime = await this.samplePoller.DelayAsync(requestDateTime, interval, cancellationToken);
                log.InfoFormat("Polling samples for '{0}'", configuration.ControllerName);
                // The query timeout is five seconds shorter than the interval. For example, a
                // 60-second interval gives the query 55 seconds. The interval therefore needs to
                // exceed five seconds for the query to get any time.
                using (CancellationTokenSource timeoutTokenSource = new CancellationTokenSource(interval.Add(TimeSpan.FromSeconds(-5))))
                using (CancellationTokenSource queryTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token))
                {
                    try
                    {
                        // QueryAccessPointsAsync refreshes the driver before listing access
                        // points, unlike the discovery path.
                        var accessPoints = await this.QueryAccessPointsAsync(configuration.ControllerId, wifiController, queryTokenSource.Token);
                        var samples = sampleBuilder.BuildSamples(pollDateTime, accessPoints, configuration);
                        log.DebugFormat("Sendable samples: {0}", samples.Count);
                        // An empty sample list is not posted.
                        if (samples.Any())
                        {
                            await this.SendNewSamplesAsync(samples, cancellationToken);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Only the query timeout counts as the device being unreachable, and then
                        // every configured access point with an Id gets an empty sample. Cancellation of the
                        // outer token sends nothing.
                        if (timeoutTokenSource.IsCancellationRequested)
                        {
                            await this.SendUncontactableSamplesAsync(sampleBuilder, configuration, pollDateTime, cancellationToken);
                        }
                    }
                    catch (Exception exception)
                    {
                        log.ErrorFormat("There was an error querying the access points.\nController: {1}\n: {0}", exception, configuration);
                        // The try also covers sample building and sending, so a failure in either
                        // of these also leads to empty samples being posted.
                        await this.SendUncontactableSamplesAsync(sampleBuilder, configuration, pollDateTime, cancellationToken);
                    }
                    finally
                    {
                        log.InfoFormat("Polling samples for '{0}' finished", configuration.ControllerName);
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// configuration.AccessPoints is not null on this path, because PollSamplesAsync returns
        /// before its loop when the list is null or empty.
        /// </summary>
        private async Task SendUncontactableSamplesAsync(WiFiSampleBuilder sampleBuilder, WiFiController configuration, DateTime pollDateTime, CancellationToken cancellationToken)
        {
            log.DebugFormat("Device is uncontactable. Sending empty samples.");
            // Access points without an Id are always left out, since a sample needs an Id.
            var samples = configuration.AccessPoints.Where(ap => ap.Id.HasValue).Select(ap => sampleBuilder.UncontactableSample(pollDateTime, ap.Id.Value)).ToList();
            await this.SendNewSamplesAsync(samples, cancellationToken);
        }


        private async Task SendNewSamplesAsync(System.Collections.Generic.IList<WapSample> samples, CancellationToken cancellationToken)
        {
            var sample = new WapSamplesMessage
            {
                Samples = samples
            };
            await this.PostAsync(sample, cancellationToken);
        }


        /// <summary>
        /// This is an inner join of discovered to configured entries on Identifier equal to
        /// MacAddress, kept only where the names differ. For example, discovered AA named Lobby and
        /// configured AA named Hall give one update named Lobby that carries the configured Id. A
        /// MAC configured twice yields one row per pairing.
        /// </summary>
        private async Task SendAccessPointsUpdatesAsync(WiFiController configuration, System.Collections.Generic.IList<IAccessPoint> accessPoints, CancellationToken cancellationToken)
        {
            // When nothing is configured, the join matches nothing and no update is sent.
            var configuredWaps = configuration.AccessPoints ?? new WirelessAccessPoint[0];
            var updatedWap = (from joinResult in accessPoints.Join(configuredWaps, discoveredWap => discoveredWap.Identifier, configurationWap => configurationWap.MacAddress, (discoveredWap, configurationWap) => new { discoveredWap, configurationWap })

                              where joinResult.discoveredWap.Name != joinResult.configurationWap.Name
                              select this.Map(configuration.ControllerId, joinResult.configurationWap.Id, joinResult.discoveredWap)).ToList();


            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Found {0} access points updates", updatedWap.Count);
                foreach (var w in updatedWap)
                {
                    log.DebugFormat("WAP Updates: {0}", w);
                }
            }

            // An update message is posted only when at least one name differs.
            if (updatedWap.Any())
            {
                var updateMessage = new UpdateWapsMessage
                {
                    WirelessAccessPoints = updatedWap
                };
                await this.PostAsync(updateMessage, cancellationToken);
            }
        }

        /// <summary>
        /// Uses the same join as the name-update path but without the name filter, so every
        /// discovered access point with a configured MAC is reported with its configured Id.
        /// </summary>
        private async Task SendAccessPointsInformationAsync(WiFiController configuration, System.Collections.Generic.IList<IAccessPoint> accessPoints, CancellationToken cancellationToken)
        {
            var configuredWaps = configuration.AccessPoints ?? new WirelessAccessPoint[0];
            var infoWaps = (from joinResult in accessPoints.Join(configuredWaps, discoveredWap => discoveredWap.Identifier, configurationWap => configurationWap.MacAddress, (discoveredWap, configurationWap) => new { discoveredWap, configurationWap })
                            select this.Map(configuration.ControllerId, joinResult.configurationWap.Id, joinResult.discoveredWap)).ToList();

            log.DebugFormat("Sending information for {0} access points", infoWaps.Count);

            if (infoWaps.Any())
            {
                var infoMessage = new InformationUpdateWapsMessage
                {
                    WirelessAccessPoints = infoWaps
                };
                await this.PostAsync(infoMessage, cancellationToken);
            }
        }

        private async Task SendNewAccessPointsAsync(WiFiController configuration, System.Collections.Generic.IEnumerable<IAccessPoint> accessPoints, CancellationToken cancellationToken)
        {
            var configuredWaps = configuration.AccessPoints ?? new WirelessAccessPoint[0];

            // Rows with no configured entry paired are the new access points. They are mapped with
            // a null Id because they have no configured record yet.
            var newWaps = (from joinResult in accessPoints.LeftOuterJoin(configuredWaps, discoveredWap => discoveredWap.Identifier, configurationWap => configurationWap.MacAddress, (discoveredWap, configurationWap) => new { discoveredWap, configurationWap })
                           where joinResult.configurationWap == null
                           select this.Map(configuration.ControllerId, null, joinResult.discoveredWap)).ToList();


            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Found {0} new access points", newWaps.Count);

                foreach (var w in newWaps)
                {
                    log.DebugFormat("New WAP: {0}", w);
                }
            }

            // A discovery message is posted only when at least one new access point was found.
            if (newWaps.Any())
            {
                var message = new DiscoveredWapsMessage
                {
                    WirelessAccessPoints = newWaps
                };
                await this.PostAsync(message, cancellationToken);
            }
        }

        /// <summary>
        /// controllerId is used only for logging. ToList enumerates the driver's result once, while
        /// the given token is still in effect.
        /// </summary>
        private async Task<System.Collections.Generic.IList<IAccessPoint>> DiscoverAccessPointsAsync(int controllerId, IWiFiDriver wifiController, CancellationToken cancellationToken)
        {
            log.DebugFormat("Requesting access points for controller ID: {0}", controllerId);
            var accessPoints = (await wifiController.GetAccessPointsAsync(cancellationToken)).ToList();
            log.DebugFormat("Found {0} access points", accessPoints.Count);

            return accessPoints;
        }

        /// <summary>
        /// Used only by the samples loop; the refresh and the listing share the same timeout-linked
        /// token.
        /// </summary>
        private async Task<System.Collections.Generic.IList<IAccessPoint>> QueryAccessPointsAsync(int controllerId, IWiFiDriver wifiController, CancellationToken cancellationToken)
        {
            log.DebugFormat("Requesting Access Points and clients for controller ID: {0}", controllerId);

            // refresh controller information before querying access points and clients
            await wifiController.RefreshAsync(cancellationToken);

            var accessPoints = (await wifiController.GetAccessPointsAsync(cancellationToken)).ToList();

            log.DebugFormat("Found {0} access points", accessPoints.Count);

            return accessPoints;
        }

        /// <summary>
        /// Builds the message form of a discovered access point. Name, MAC, serial and model come
        /// from the driver, and the Id comes from the caller.
        /// </summary>
        private WirelessAccessPoint Map(int controllerId, int? wapId, IAccessPoint discoveredWap)
        {
            var r = new WirelessAccessPoint
            {
                Name = discoveredWap.Name,
                ControllerId = controllerId,
                MacAddress = discoveredWap.Identifier,
                Id = wapId,
                Serial = discoveredWap.Serial,
                Model = discoveredWap.Model,
            };

            // Duplicate SSIDs across channels are collapsed. If Channels is null, Ssids stays null
            // rather than becoming empty.
            r.Ssids = discoveredWap.Channels?.Select(channel => channel.Ssid).Distinct().ToList();

            return r;
        }

        /// <summary>
        /// Each typed overload fixes the action name that becomes the last part of the destination
        /// URI.
        /// </summary>
        private async Task PostAsync(DiscoveredWapsMessage waps, CancellationToken cancellationToken)
        {
            await this.PostAsync(waps, "DiscoveredWapsMessage", cancellationToken);
        }

        private async Task PostAsync(WapSamplesMessage samples, CancellationToken cancellationToken)
        {
            await this.PostAsync(samples, "WapSamplesMessage", cancellationToken);
        }

        private async Task PostAsync(UpdateWapsMessage waps, CancellationToken cancellationToken)
        {
            await this.PostAsync(waps, "UpdateWapsMessage", cancellationToken);
        }

        private async Task PostAsync(InformationUpdateWapsMessage waps, CancellationToken cancellationToken)
        {
            await this.PostAsync(waps, "InformationUpdateWapsMessage", cancellationToken);
        }

        /// <summary>
        /// Wraps the payload in an envelope, then retries routing every backoffInterval, ten
        /// seconds, until a RouteAsync call returns without throwing or the token is cancelled.
        /// </summary>
        private async Task PostAsync(object waps, string messageAction, CancellationToken cancellationToken)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Sending data back to the backend.");
            }

            var message = MessageEnvelopeFactory.Default.CreateMessageEnvelope(waps);

            // Addressed to any gateway under this module's name, with the action naming the
            // message type.
            message.Header.Destination = AgentUri.CreateGatewayUri(GatewayName.Any, this.context.ModuleName, messageAction);

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    this.context.RouteAsync(message);
                    return;
                }
                catch (Exception exception)
                {
                    WiFiControllerTaskFactory.log.Error($"Unable to send message: ", exception);
                    await this.discoveryDelayFactory.CreateDelay(this.backoffInterval, cancellationToken);
                }
            }
            // Reached only if cancellation happens before a routing call succeeds. For example, a
            // token already cancelled on entry sends nothing and throws here.
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}

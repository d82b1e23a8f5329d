/*
 * Runs the agent side of the CLI poller. Unless a GUI poller is installed, it takes each received
 * poller configuration, replaces the connection settings the agent controls, caches the result and
 * hands the poller list to the watch manager, which runs the pollers. A cached configuration is
 * replayed after a delay at startup, but only if no live configuration has started a poller by
 * then. A local proxy is created once from the first poller's hlserver setting, and each poller's
 * server setting points at it. Wait shuts down in order: base, proxy, cached-load task, then the
 * pollers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Modules.Poller.Contracts;
using Ralnovex.Agent.Modules.Poller.TProxy;
using Ralnovex.Common.Utils.Adapters.IO;
using Ralnovex.Common.Utils.Adapters.Threading;
using System.Threading;
using Ralnovex.Agent.Modules.Poller.TProxy.Compression;

namespace Ralnovex.Agent.Modules.Poller.Handlers.Lifetime
{
    /// <summary>
    /// Controls poller tasks/
    /// </summary>
    internal sealed class PollerLifetimeHandler
        : ConfiguredAgentHandler<PollerConfigurationRequest, PollerConfigurationResponse> 
    {
        /// <summary>
        /// Holds the last applied configuration, token included; it is replayed at startup and
        /// supplies the token when a later configuration arrives without one.
        /// </summary>
        private readonly IConfigurationRepository<PollerConfigurationResponse> configurationRepository;
        /// <summary>
        /// Owns the running pollers; this class passes an empty list to UpdateWatches to stop them.
        /// </summary>
        private readonly IWatchManager<PollerConfiguration> taskManager;
        private readonly IPollerEnvironment pollerEnvironment;
        /// <summary>
        /// Created at most once, by StartProxyServer; null until a configuration whose first poller
        /// has an hlserver setting has been run.
        /// </summary>
        private ProxyServer proxyServer;
        private readonly ushort proxyServerPort;
        /// <summary>
        /// False when the GUI poller is installed; then configurations are ignored, no request is
        /// built and Wait leaves the pollers alone.
        /// </summary>
        private bool managePollers;
        private readonly TimeSpan loadCacheDelay;

        // internal for testing
        internal Task LoadCacheTask;

        /// <summary>
        /// Defaults: a configuration request every 10 minutes, the cached configuration replayed 60
        /// seconds after Initialize, and proxy port 86.
        /// </summary>
        public PollerLifetimeHandler(IConfigurationRepository<PollerConfigurationResponse> configurationRepository, IWatchManager<PollerConfiguration> taskManager)
            : this(configurationRepository, taskManager, new DelayFactory(), new PollerEnvironment( new DirectoryInfoFactory()), TimeSpan.FromMinutes( 10 ), TimeSpan.FromSeconds( 60 ))
        {
        }

        public PollerLifetimeHandler(IConfigurationRepository<PollerConfigurationResponse> configurationRepository, IWatchManager<PollerConfiguration> taskManager, IDelayFactory delayFactory, IPollerEnvironment pollerEnvironment, TimeSpan configurationRequestInterval, TimeSpan loadCacheDelay, ushort proxyServerPort = 86)
            : base(delayFactory, configurationRequestInterval)
        {
            if (configurationRepository == null)
                throw new ArgumentNullException("configurationRepository");
            if (taskManager == null)
                throw new ArgumentNullException("taskManager");
            if (pollerEnvironment == null)
                throw new ArgumentNullException("pollerEnvironment");

            this.configurationRepository = configurationRepository;
            this.taskManager = taskManager;
            this.pollerEnvironment = pollerEnvironment;
            this.loadCacheDelay = loadCacheDelay;
            this.proxyServerPort = proxyServerPort;
        }

        /// <summary>
        /// Initializes the handler with the specified context.
        /// </summary>
        /// <param name="context">The initialization context to use.</param>
        public override void Initialize(ModuleContext context)
        {
            // ApplyConfiguration, BuildConfigurationRequest and Wait all branch on this flag.
            this.managePollers = !this.pollerEnvironment.IsGuiPollerInstalled();

            // The delayed replay uses the module's cancellation token, so cancelling it ends the
            // wait without starting anything.
            if( this.managePollers)
                this.LoadCacheTask = this.RunCachedConfigurationAsync(this.loadCacheDelay, context.CancellationToken);
            else
                this.Log.Info("The GUI poller is installed, so the cli poller will not be started.");

            base.Initialize(context);
        }

        /// <summary>
        /// Wait for pending modules to finish any final operations before proceeding with the shutdown process.
        /// </summary>
        public override void Wait()
        {
            base.Wait();

            this.proxyServer?.Dispose();

            // The replay task swallows cancellation and logs other errors, so this wait does not
            // throw for them; it can block until the delay ends if the token is not yet cancelled.
            this.LoadCacheTask?.Wait();

            try
            {
                // A failure while stopping pollers is logged, not thrown, so the rest of shutdown
                // still proceeds.
                if (this.managePollers)
                    this.taskManager.Shutdown();
            }
            catch (Exception ex)
            {
                this.Log.Error("Error stopping pollers:", ex);
            }
        }

        /// <summary>
        /// Applies the agent configuration.
        /// </summary>
        /// <param name="configuration">The agent configuration to apply.</param>
        /// <param name="cancellationToken"></param>
        protected override void ApplyConfiguration(PollerConfigurationResponse configuration, CancellationToken cancellationToken)
        {
            if (!this.managePollers)
                return;

            if (configuration.Pollers.Count > 1)
            {
                // The CLI poller doesnt currently support more than one instance at at time.
                this.Log.Warn("More than one poller configuration received from Ralnovex. Will only run first one");
                // Keeps the first entry in list order; pollers A and B become just A.
                configuration.Pollers = configuration.Pollers.Take(1).ToList();
            }

            // A non-empty token in the response means a new token was issued; running pollers are
            // stopped here so the later UpdateWatches starts them with it.
            var tokenChanged = !string.IsNullOrWhiteSpace(configuration.Token);
            if (tokenChanged)
            {
                if( this.taskManager.Watches.Any() )
                {
                    this.Log.InfoFormat("A new security token has been received. Stopping pollers.");
                    this.taskManager.UpdateWatches(new List<PollerConfiguration>());
                }
            }

            // Must run before AppendSettings, so a response without a token still gets the cached
            // token written into AgentAuthentication.
            this.MergeCachedSettings(configuration);

            var ralnovexHostName = this.GetRalnovexHostName();
            this.AppendSettings(configuration, ralnovexHostName);

            // Saved after the forced settings are added, so a startup replay of the cache runs
            // exactly what was last applied.
            this.configurationRepository.Save(configuration);

            this.RunConfiguration(configuration);
        }

        /// <summary>
        /// Builds a configuration request.
        /// </summary>
        /// <returns>A configuration request.</returns>
        protected override PollerConfigurationRequest BuildConfigurationRequest()
        {
            // Returns null instead of a request while the GUI poller is installed.
            if (!this.managePollers)
                return null;

            return new PollerConfigurationRequest();
        }

        /// <summary>
        /// Logs the received agent configuration.
        /// </summary>
        /// <param name="configuration">The configuration to log.</param>
        protected override void LogConfiguration(PollerConfigurationResponse configuration)
        {
            // Skips all work, including walking every setting, unless debug logging is on.
            if (!this.Log.IsDebugEnabled)
                return;

            this.Log.Debug("Poller configuration:");

            if (configuration.Pollers == null)
            {
                this.Log.Debug( "  No pollers in configuration.");
                return;
            }

            foreach (var poller in configuration.Pollers)
            {
                this.Log.Debug("  Name: " + poller.Name);
                this.Log.Debug( "  Settings: ");
                foreach (var setting in poller.Settings)
                    this.Log.DebugFormat("    " + setting.Name + ": " + setting.Value);
            }
        }

        private void MergeCachedSettings(PollerConfigurationResponse configuration)
        {
            PollerConfigurationResponse cached;
            // With no cache the token stays as received, which may be empty.
            if (!this.configurationRepository.TryLoad(out cached))
                return;

            // Only fills a missing token; a token in the response wins over the cached one.
            if (string.IsNullOrWhiteSpace(configuration.Token))
                configuration.Token = cached.Token;
        }

        private void AppendSettings(PollerConfigurationResponse configuration, string ralnovexHostName)
        {
            var perfMonPath = this.pollerEnvironment.GetPerformanceMonitorIniPath();

            string[] settingsNotAllowedFromRalnovex = { "server", "hlserver", "forceHttpRagConnect", "PerfMonFilePath", "AgentAuthentication" };

            foreach (var poller in configuration.Pollers)
            {
                poller.Settings = poller.Settings.Where(setting => !settingsNotAllowedFromRalnovex.Contains(setting.Name, StringComparer.OrdinalIgnoreCase)).ToList();

                poller.Settings.Add(new ConfigurationSetting("server", this.GetPollerProxyUrl()));
                poller.Settings.Add(new ConfigurationSetting("forceHttpRagConnect", "1"));
                poller.Settings.Add(new ConfigurationSetting("hlserver", ralnovexHostName));
                poller.Settings.Add(new ConfigurationSetting("AgentAuthentication", configuration.Token));
                poller.Settings.Add(new ConfigurationSetting("PerfMonFilePath", perfMonPath ));
            }
        }

        private string GetRalnovexHostName()
        {
            // Reads the source of the message being handled; ApplyConfiguration is the only
            // caller.
            return this.Message.Header.Source.HostName.Name;
        }

        private async Task RunCachedConfigurationAsync(TimeSpan delay, CancellationToken cancellationToken)
        {
            try
            {
                // Cancellation during the delay lands in the empty catch below, and the replay is
                // skipped.
                await Task.Delay(delay, cancellationToken);
                this.RunCachedConfiguration();
            }
            catch (OperationCanceledException)
            {
            }
            catch( Exception ex)
            {
                this.Log.Warn("Failed to load cached configuration", ex);
            }
        }

        private void RunCachedConfiguration()
        {
            // A live configuration that arrived during the delay has already started the poller
            // and takes precedence over the cache.
            if (this.taskManager.Watches.Any())
            {
                this.Log.Debug("Poller is already running, so skipping start from cached config");
                return;
            }

            PollerConfigurationResponse configuration;
            if (!this.configurationRepository.TryLoad(out configuration))
            {
                this.Log.Warn("Not starting poller as no configuration cached");
                return;
            }

            // The cached configuration already carries the forced settings added before it was
            // saved, so it is run as is.
            this.RunConfiguration(configuration);
        }

        private void RunConfiguration(PollerConfigurationResponse configuration)
        {
            try
            {
                // No pollers: any running ones are stopped by giving the watch manager an empty
                // list.
                if (configuration.Pollers.Count <= 0)
                {
                    this.Log.Info("Configuration has no pollers");
                    this.taskManager.UpdateWatches(new List<PollerConfiguration>());
                    return;
                }

                // Without a token nothing starts; a request with ResetToken set is sent instead.
                if (string.IsNullOrWhiteSpace(configuration.Token))
                {
                    this.Log.Error("Cannot start poller as configuration does not have a valid token. Will request new token");
                    PollerConfigurationRequest request = new PollerConfigurationRequest() {ResetToken = true};
                    RequestConfiguration(request);
                    return;
                }

                // The proxy is started before the pollers, whose server setting points at it, and
                // only the first poller's hlserver is used.
                StartProxyServer(configuration.Pollers.First());

                this.taskManager.UpdateWatches(configuration.Pollers);
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed so neither ApplyConfiguration nor the replay
                // task fails.
                this.Log.Error("The poller could not be run", e);
            }
        }

        private string GetPollerProxyUrl()
        {
            return $"127.0.0.1:{this.proxyServerPort}";
        }

        private void StartProxyServer(PollerConfiguration config)
        {
            // Once created, the proxy is kept; a later configuration with another hlserver does
            // not rebuild it.
            if (this.proxyServer != null)
                return;

            // Reads the hlserver value that AppendSettings added; the name match is exact and
            // case-sensitive.
            string ralnovexHostName = config.Settings.FirstOrDefault((
                setting => setting.Name == "hlserver"))?.Value;

            if (string.IsNullOrWhiteSpace(ralnovexHostName))
            {
                this.Log.Warn("Poller has no hlserver, so not starting TProxy");
                return;
            }

            // Built from the hlserver host, port 443, the local proxy port and no compression.
            ProxyConfiguration proxyConfig = new ProxyConfiguration(ralnovexHostName, 443, this.proxyServerPort, CompressionType.None);

            var server = new ProxyServer(proxyConfig);

            // Kept only once it has opened, so a relay that failed to open is tried again with the
            // next configuration.
            server.OpenAsync();
            this.proxyServer = server;
        }
    }
}

/*
 * Base Windows service for one agent module. StartService sets environment variables and parses
 * the command line, then gets a host from the derived class's factory and starts its task.
 * StopService cancels that task, waits for it and then for the module to finish, and finally
 * disposes the service. If the host task ends on its own, the service stops itself. The isStopping
 * flag keeps these paths from stopping twice, and a disposed service throws on start or stop.
 */
namespace Ralnovex.Agent.Framework.Modules
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Configuration;
    using log4net;
    using Utils;
    using Common.Utils;
    using Common.Utils.Parser;

    public abstract class ModuleService : WindowsService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created in StartService and cancelled in StopService; its token is the one the host and
        /// module observe.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private bool disposed;
        private ModuleHost host;
        /// <summary>
        /// Set at the start of StopService, so a second stop, or the host task ending during a
        /// stop, does nothing.
        /// </summary>
        private bool isStopping;

        
        
        protected abstract ModuleName ModuleName { get; }

        protected Ralnovex.Common.Utils.CommandLine CommandLine { get; private set; }

        protected Version Version
        {
            get { return AssemblyInformation.FileVersion; }
        }

        protected abstract IAgentModule CreateModule(CancellationToken cancellationToken);
        protected abstract IModuleHostFactory CreateModuleHostFactory();
        protected abstract Ralnovex.Common.Utils.CommandLine ParseCommandLine(string[] args);

        /// <summary>
        /// The default ignores the context and builds the module from the token alone; override it
        /// to use the context.
        /// </summary>
        protected virtual Func<ModuleContext, CancellationToken, IAgentModule> CreateModuleFactory()
        {
            return (context, token) => CreateModule(token);
        }

        /// <summary>
        /// ServiceName is read from the abstract ModuleName in this base constructor. A derived
        /// class must therefore be able to return ModuleName before its own constructor body has
        /// run.
        /// </summary>
        protected ModuleService()
        {
            ServiceName = string.Format(CultureInfo.InvariantCulture, "HL.Agent.{0}-{1}", ModuleName.Name, ModuleName.Version);
        }

        #region Protected Methods

        /// <summary>
        /// The base is disposed on every call, but the host and token source only once, guarded by
        /// disposed. The host reference is cleared even when not disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposed == false)
            {
                log.DebugFormat("Disposing {0}.", typeof(ModuleService).Name);

                if (disposing)
                {
                    if (host != null)
                    {
                        host.Dispose();
                    }

                    if (cancellationTokenSource != null)
                    {
                        cancellationTokenSource.Dispose();
                    }
                }

                host = null;
                disposed = true;

                log.DebugFormat("Disposed {0}.", typeof(ModuleService).Name);
            }
        }

        /// <summary>
        /// Logs and flushes both before and after stopping, allowing up to 5000 ms for each flush.
        /// </summary>
        protected override void ShutdownService()
        {
            // Ensure we log something to the agent log, if not there is not log entry at all for it!
            log.InfoFormat("Shutdown service module for: {0}", ModuleName);
            
            // Force log files to be updated.
            LogManager.Flush(5000);
            
            base.ShutdownService();
            StopService();
            
            // Force log files to be updated.
            LogManager.Flush(5000);
        }

        /// <summary>
        /// Sets the module name, version and data path variables before the command line is parsed,
        /// and agentname after it, so all are in place before the module is created. Any exception
        /// is logged and rethrown.
        /// </summary>
        protected override void StartService(string[] args)
        {
            ThrowOnDisposed();

            try
            {
                AppDomain.CurrentDomain.DomainUnload += CurrentDomainDomainUnload;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
                
                string commonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string moduleFolder = System.IO.Path.Combine(commonFolder, @"belvoLio\Ralnovex\Agent\Modules", ModuleName.Name);
                string moduleVersionFolder = System.IO.Path.Combine(moduleFolder, ModuleName.Version.ToString());
                Environment.SetEnvironmentVariable("moduledatapath", moduleFolder);
                Environment.SetEnvironmentVariable("moduleversiondatapath", moduleVersionFolder);
                Environment.SetEnvironmentVariable("modulename", ModuleName.Name);
                Environment.SetEnvironmentVariable("moduleversion", ModuleName.Version.ToString());

                log.InfoFormat("Command line args count: {0}", args != null ? args.Length : 0);
                if (log.IsInfoEnabled && args != null)
                {
                    StringBuilder commandLine = new StringBuilder();
                    foreach (string arg in args)
                    {
                        commandLine.Append(arg);
                        commandLine.Append(" ");
                    }
                    log.Info("Command line: " + commandLine);     
                }
                
                CommandLine = ParseCommandLine(args);
                CommandLine.ProcessOptions();

                // Expose the agent name as an environment variable.
                AgentModuleServiceCommandLine agentModuleServiceCommandLine = CommandLine as AgentModuleServiceCommandLine;
                if (agentModuleServiceCommandLine != null)
                {                   
                    Environment.SetEnvironmentVariable("agentname", agentModuleServiceCommandLine.AgentName);                    
                }

                ServiceSettings serviceSettings = new ServiceSettings(ModuleName);
                // Records the start time in UTC on the module's service settings.
                serviceSettings.LastStartDate = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc);

                UpgradeableServiceCommandLine upgradeableCommandLine = CommandLine as UpgradeableServiceCommandLine;
                // The upgrade version is known only when the parsed command line supports
                // upgrades; otherwise null is passed to the host.
                Version upgradeFrom = upgradeableCommandLine != null ? upgradeableCommandLine.UpgradeFrom : null;

                log.InfoFormat("Starting module: {0}", ModuleName);

                IModuleHostFactory hostFactory = CreateModuleHostFactory();
                Func<ModuleContext, CancellationToken, IAgentModule> moduleFactory = CreateModuleFactory();

                cancellationTokenSource = new CancellationTokenSource();
                host = hostFactory.Create(ModuleName, moduleFactory, upgradeFrom, cancellationTokenSource.Token);
                // The continuation is attached before Start, so it runs even if the task ends at
                // once. It runs however the task ends, including by fault or cancellation.
                host.Task.ContinueWith(componentTask => OnModuleHostExiting());
                host.Task.Start();                
                log.InfoFormat("Started service module for: {0}", ModuleName);
            }
            catch (Exception exception)
            {
                log.Error("Error starting service", exception);
                throw;
            }
        }

        /// <summary>
        /// Runs once. It cancels the host, waits for its task, then waits up to ten minutes for the
        /// module's own Wait. When not console hosted, it asks for another second from the service
        /// control manager on each loop. Errors in either wait are logged, not thrown. Dispose
        /// always runs afterwards, so the service cannot be started again.
        /// </summary>
        protected override void StopService()
        {
            ThrowOnDisposed();
            if (isStopping)
            {
                return;
            }
            isStopping = true;

            log.InfoFormat("Stopping service module for: {0}", ModuleName);
            try
            {
                if (host != null && cancellationTokenSource != null)
                {
                    // Cancel the module host.
                    cancellationTokenSource.Cancel();

                    try
                    {
                        log.Info("Waiting for module host task to exit.");
                        // Wait for the module to shutdown gracefully.
                        host.Task.Wait();
                    }
                    catch (AggregateException exception)
                    {
                        // Ignore cancellation exceptions as we threw them ourselves.
                        if (host.Task.IsCanceled == false)
                        {
                            // A cancelled host task is the expected result of the Cancel above, so
                            // only other outcomes are logged.
                            log.Error("Error during shutdown of module host.", exception);
                        }
                    }
                    finally
                    {
                        // Just to double check when debugging
                        log.InfoFormat("ModuleHost exited: {0}.", host.Task.Status);
                    }

                    try
                    {
                        log.Info("Waiting for module to shutdown.");

                        using (CancellationTokenSource cancellation = new CancellationTokenSource(TimeSpan.FromMinutes(10)))
                        {
                            Task task = Task.Run(() => host.Module.Wait(), cancellation.Token);
                            // Polls every second until the module's Wait finishes or the
                            // ten-minute token fires. For example, a module taking 90 seconds
                            // gives about 90 polls and 90 extra-time requests.
                            while (task.Wait(1000) == false && cancellation.IsCancellationRequested == false)
                            {
                                if (IsConsoleHosted == false)
                                {
                                    // Keep the service control manager waiting while the module shuts down.
                                    RequestAdditionalTime(1000);
                                }
                            }
                        }

                        log.Info("Module shutdown.");
                    }
                    catch (Exception exception)
                    {
                        log.Error("Error waiting for module to shutdown.", exception);
                    }
                }
            }
            finally
            {
                Dispose();
                log.InfoFormat("Stopped service module for: {0}", ModuleName);
            }
        }

        protected void ThrowOnDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
        #endregion

        #region Private Methods

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            log.FatalFormat("Unhandled exception in agent module '{0}: {1}", ModuleName, e.ExceptionObject);
        }

        private void CurrentDomainDomainUnload(object sender, EventArgs e)
        {
            log.DebugFormat("Agent service module unloading: {0}", ModuleName);
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainUnhandledException;
            AppDomain.CurrentDomain.DomainUnload -= CurrentDomainDomainUnload;
        }

        #endregion
        /// <summary>
        /// Runs when the host task ends while no stop is in progress. A console-hosted run calls
        /// StopService directly, while a service calls Stop.
        /// </summary>
        private void OnModuleHostExiting()
        {
            if (isStopping == false)
            {
                if (IsConsoleHosted)
                {
                    StopService();
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}

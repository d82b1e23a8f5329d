/*
 * Controls an installed module's Windows service from the agent side through an IServiceManager.
 * Start launches the service with this process's command line, first stopping it when the running
 * instance was started with a different agent name or debugger flag. Stop asks the service to stop
 * within the behavior's shutdown timeout. After disposal, the properties, Start and Stop all throw
 * ObjectDisposedException.
 */
namespace Ralnovex.Agent.Framework.Modules
{
    using System;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Threading;
    using Configuration;
    using ServiceProcess;
    using log4net;
    using Common.Utils;
    using Common.Utils.Parser;

    internal sealed class ModuleServiceProcess : IModuleProcess
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private bool disposed;
        private readonly ModuleBehavior behavior;
        private readonly CancellationToken cancellationToken;
        private readonly CommandLine commandLine;
        private readonly ModuleName name;
        private readonly IServiceManager serviceManager;

        internal ModuleServiceProcess(ModuleName module, CommandLine commandLine, ModuleBehavior behavior, IServiceManager serviceManager, CancellationToken cancellationToken)
        {
            if (module == null) throw new ArgumentNullException("module");
            this.name = module;
            if (commandLine == null) throw new ArgumentNullException("commandLine");
            this.commandLine = commandLine;
            if (behavior == null) throw new ArgumentNullException("behavior");
            this.behavior = behavior;
            if (serviceManager == null) throw new ArgumentNullException("serviceManager");
            this.serviceManager = serviceManager;

            this.cancellationToken = cancellationToken;            
        }
                
        public ModuleName Name
        {
            get
            {
                ThrowOnDisposed();
                return name;
            }
        }

        public ModuleBehavior Behavior
        {
            get
            {
                ThrowOnDisposed();
                return behavior;
            }
        }

        public CommandLine CommandLine
        {
            get
            {
                ThrowOnDisposed();
                return commandLine;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);            
        }

        /// <summary>
        /// A running service with an unchanged command line is left alone. A changed one is stopped
        /// and then started with the new command line. A service that is not running is simply
        /// started.
        /// </summary>
        public void Start()
        {
            ThrowOnDisposed();

            if (serviceManager.Status == ServiceControllerStatus.Running)
            {
                // Check whether the command line settings have changed
                bool isChanged = HasCommandLineChanged();
                if (isChanged)
                {
                    serviceManager.Stop(cancellationToken);
                }
                else
                {
                    log.InfoFormat("Module service already started for: {0}", name);
                    return;
                }
            }

            serviceManager.Start(CommandLine, cancellationToken);
        }

        /// <summary>
        /// Splits the stored command line on spaces, parses it, and compares it with the current
        /// one on agent name and debugger flag only, so other options never trigger a restart. With
        /// no stored command line, it reports no change.
        /// </summary>
        private bool HasCommandLineChanged()
        {
            ServiceSettings serviceSettings = new ServiceSettings(name);
            if (string.IsNullOrEmpty(serviceSettings.CommandLine))
            {
                return false;
            }
            
            AgentModuleServiceCommandLine centralisedAgentModuleServiceCommandLine = CommandLineParser.Parse<AgentModuleServiceCommandLine>(serviceSettings.CommandLine.Split(' '));
            AgentModuleServiceCommandLine actualAgentModuleServiceCommandLine = (AgentModuleServiceCommandLine)commandLine;

            bool commandLineChanged = actualAgentModuleServiceCommandLine.AgentName != centralisedAgentModuleServiceCommandLine.AgentName ||
                                      actualAgentModuleServiceCommandLine.LaunchDebugger != centralisedAgentModuleServiceCommandLine.LaunchDebugger;
            return commandLineChanged;
        }

        /// <summary>
        /// Uses a fresh token that cancels after Behavior.ShutdownTimeout, not the constructor's
        /// token, so a stop is bounded by that timeout.
        /// </summary>
        public void Stop()
        {
            ThrowOnDisposed();
            using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(Behavior.ShutdownTimeout))
            {
                serviceManager.Stop(cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Idempotent: the service manager is disposed only on the first call.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed == false)
            {
                if (disposing)
                {
                    if (serviceManager != null)
                    {
                        serviceManager.Dispose();
                    }
                }

                disposed = true;
            }
        }

        private void ThrowOnDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }
    }
}

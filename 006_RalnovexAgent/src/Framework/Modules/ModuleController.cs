/*
 * Background task that starts every installed module process when it runs, then drains a module
 * control queue until cancelled. It can also stop all modules on request. Module names come from
 * the service installation repository. Each name gets a fresh IModuleProcess from the factory,
 * which is used for one Start or Stop and then disposed. Starts and stops run in parallel, and a
 * failure for one module is logged without affecting the others. Disposing the controller disposes
 * the queue and makes StopModules throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Common.Messaging;
using Ralnovex.Common.Messaging.Msmq;

namespace Ralnovex.Agent.Framework.Modules
{
    sealed class ModuleController : ComponentTask, IModuleController
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        readonly IMessageQueueReceiver<MsmqMessageHandle> moduleControlMessageQueue;
        readonly IFactory<IModuleProcess, ModuleName> moduleProcessFactory;
        bool disposed;
        readonly IServiceInstallationRepository serviceRepository;

        /// <summary>
        /// This constructor builds the process factory from the agent name, the behaviors, the
        /// command line's LaunchDebugger flag and the token; the internal one takes a ready-made
        /// factory.
        /// </summary>
        public ModuleController(AgentName agentName, IServiceInstallationRepository serviceRepository, IEnumerable<ModuleBehavior> moduleBehaviors, IMessageQueueReceiver<MsmqMessageHandle> moduleControlMessageQueue, AgentServiceCommandLine commandLine, CancellationToken cancellationToken)
            : this(serviceRepository, new ModuleServiceProcessFactory(agentName, moduleBehaviors, commandLine.LaunchDebugger, cancellationToken), moduleControlMessageQueue, commandLine, cancellationToken)
        {
        }

        internal ModuleController(IServiceInstallationRepository serviceRepository, IFactory<IModuleProcess, ModuleName> moduleProcessFactory, IMessageQueueReceiver<MsmqMessageHandle> moduleControlMessageQueue, AgentServiceCommandLine commandLine, CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            // commandLine is only null-checked here; its value is read only by the public
            // constructor.
            if (commandLine == null)
            {
                throw new ArgumentNullException("commandLine");
            }

            this.serviceRepository = serviceRepository ?? throw new ArgumentNullException("serviceRepository");
            this.moduleProcessFactory = moduleProcessFactory ?? throw new ArgumentNullException("moduleProcessFactory");
            this.moduleControlMessageQueue = moduleControlMessageQueue ?? throw new ArgumentNullException("moduleControlMessageQueue");
        }

        public void StopModules()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(ModuleController).Name);
            }

            log.Info("Shutting down modules.");
            // Unlike StartProcesses, this reads with the flag false and with
            // CancellationToken.None, so shutdown still gets the module list after the
            // controller's token is cancelled.
            IEnumerable<ServiceInstallation> installedServices = serviceRepository.Read(false, AgentServiceTypes.Module, CancellationToken.None);
            // Parallel.ForEach blocks until every stop has finished. StopProcess catches its own
            // exceptions, so one failing module cannot abort the rest.
            Parallel.ForEach(installedServices, info => StopProcess(new ModuleName(info.Name, info.Version)));

            log.Info("Shut down modules.");
        }

        protected override async Task RunAsync()
        {
            try
            {
                // Modules start once, before the loop. If StartProcesses throws, for example
                // because the repository read fails, RunAsync exits through finally without
                // entering the loop.
                StartProcesses();

                while (!IsCancellationRequested)
                {
                    try
                    {
                        // Each received message is removed inside a transaction. Its content is
                        // never examined, so the loop only drains the queue.
                        ReceiveResult<object, MsmqMessageHandle> receiveResult = await moduleControlMessageQueue.WaitAsync(CancellationToken);
                        using (var scope = new TransactionScope(TransactionScopeOption.Required))
                        {
                            moduleControlMessageQueue.TryRemove(receiveResult.MessageHandle);
                            scope.Complete();
                            // continue skips the 30-second delay, so successful receives follow
                            // one another directly; the delay runs only after an exception.
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If cancellation caused the error, it is logged at info level and
                        // rethrown as OperationCanceledException, which ends the task. Any other
                        // error is logged and retried after the delay.
                        if (CancellationToken.IsCancellationRequested)
                        {
                            log.Info("ModuleController cancelled.", ex);
                            CancellationToken.ThrowIfCancellationRequested();
                        }

                        log.Error("Error in ModuleController.", ex);
                    }

                    log.Debug("Waiting 30 seconds before retrying module controller queue.");
                    // The delay also watches the token, so a cancel during the wait throws
                    // TaskCanceledException out of RunAsync.
                    await Task.Delay(TimeSpan.FromSeconds(30), CancellationToken);
                }
            }
            finally
            {
                log.Debug("ModuleController task exiting.");
            }
        }

        void StartProcess(ModuleName moduleName)
        {
            using (IModuleProcess moduleProcess = moduleProcessFactory.Create(moduleName))
            {
                try
                {
                    // Start errors are logged, not rethrown, so the parallel start of other
                    // modules carries on. The process object is disposed whether or not Start
                    // succeeds.
                    moduleProcess.Start();
                }
                catch (Exception ex)
                {
                    log.Error("Error starting module: " + moduleName, ex);
                }
            }
        }

        void StartProcesses()
        {
            log.Info("Starting all installed modules");
            IEnumerable<ServiceInstallation> installedServices = serviceRepository.Read(true, AgentServiceTypes.Module, CancellationToken.None);

            Parallel.ForEach(installedServices, info => StartProcess(new ModuleName(info.Name, info.Version)));

            log.Info("Started all installed modules");
        }

        void StopProcess(ModuleName moduleName)
        {
            using (IModuleProcess moduleProcess = moduleProcessFactory.Create(moduleName))
            {
                try
                {
                    log.InfoFormat("Stopping module service: {0}", moduleName);
                    moduleProcess.Stop();
                    log.InfoFormat("Stopped module service: {0}", moduleName);
                }
                catch (OperationCanceledException)
                {
                    log.ErrorFormat("Could not stop module service in time: {0}", moduleName);    
                }
                catch (Exception ex)
                {
                    log.Error("Error stopping service: " + moduleName, ex);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposed)
            {
                // Once the disposed flag is set, a repeat Dispose leaves the queue alone.
                if (disposing)
                {
                    moduleControlMessageQueue.Dispose();
                }

                disposed = true;
            }
        }
    }
}

/*
 * Builds the process object for one module by combining three things: a command line for the
 * agent's module service, the behavior configured for that module, and a service manager for it.
 * The constructor splits the supplied behaviors into a dictionary keyed by module name and a
 * single default behavior. Create looks up the module's own behavior first and falls back to the
 * default. It passes the same cancellation token and debugger flag to every process it creates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.ServiceProcess;
using Ralnovex.Common.Utils;
using Ralnovex.Common.Utils.Adapters.Diagnostics;
using Ralnovex.Common.Utils.Adapters.ServiceProcess;

namespace Ralnovex.Agent.Framework.Modules
{
    internal sealed class ModuleServiceProcessFactory : IFactory<IModuleProcess, ModuleName>
    {
        private readonly AgentName agentName;
        private readonly CancellationToken cancellationToken;
        private readonly ModuleBehavior defaultBehavior;
        private readonly bool launchDebugger;
        private readonly IServiceManagerFactory serviceManagerFactory;
        private readonly Dictionary<string, ModuleBehavior> behaviors;

        /// <summary>
        /// Convenience overload that supplies the concrete service, controller, info and process
        /// factories.
        /// </summary>
        internal ModuleServiceProcessFactory(AgentName agentName, IEnumerable<ModuleBehavior> moduleBehaviors, bool launchDebugger, CancellationToken cancellationToken)
            : this(agentName, moduleBehaviors, launchDebugger, new ServiceManagerFactory(new ServiceControllerFactory(), new ServiceInfoFactory(), new ProcessFactory()), cancellationToken)
        {
        }

        internal ModuleServiceProcessFactory(AgentName agentName, IEnumerable<ModuleBehavior> moduleBehaviors, bool launchDebugger, IServiceManagerFactory serviceManagerFactory, CancellationToken cancellationToken)
        {
            if (agentName == null) throw new ArgumentNullException("agentName");
            if (moduleBehaviors == null) throw new ArgumentNullException("moduleBehaviors");
            this.agentName = agentName;
            this.launchDebugger = launchDebugger;
            this.serviceManagerFactory = serviceManagerFactory ?? throw new ArgumentNullException("serviceManagerFactory");
            this.cancellationToken = cancellationToken;

            behaviors = new Dictionary<string, ModuleBehavior>();
            foreach (ModuleBehavior behavior in moduleBehaviors)
            {
                // If several behaviors are marked as default, each one overwrites the previous
                // one, so the last one in the sequence wins.
                if (behavior.IsDefaultBehavior)
                {
                    defaultBehavior = behavior;
                }
                else
                {
                    // Dictionary.Add throws ArgumentException when two non-default behaviors share
                    // a module name, so the constructor fails on duplicates.
                    behaviors.Add(behavior.ModuleName, behavior);
                }
            }
        }

        public IModuleProcess Create(ModuleName context)
        {
            if (context == null) throw new ArgumentNullException("context");
            ModuleBehavior behavior = GetBehavior(context);
            // A new command line instance is built on every call, so processes never share one.
            CommandLine moduleServiceCommandLine = CreateCommandLine();
            IServiceManager serviceManager = serviceManagerFactory.CreateModuleServiceManager(context);
            return new ModuleServiceProcess(context, moduleServiceCommandLine, behavior, serviceManager, cancellationToken);
        }

        private CommandLine CreateCommandLine()
        {
            return new AgentModuleServiceCommandLine(agentName) {LaunchDebugger = launchDebugger};
        }

        private ModuleBehavior GetBehavior(ModuleName module)
        {
            ModuleBehavior behavior;
            // The lookup uses only the module's Name, so every version of a module gets the same
            // behavior.
            if (behaviors.TryGetValue(module.Name, out behavior)) 
                return behavior;
            // A module with no behavior of its own and no configured default is a configuration
            // error, not a silent fallback.
            if (defaultBehavior == null)
            {
                throw new FrameworkException(
                    string.Format(CultureInfo.InvariantCulture, "No behaviors have been specified for module '{0}'. Specify a behavior for the module, or a default behavior, in the app.config,", module));
            }
            return defaultBehavior;
        }
    }
}

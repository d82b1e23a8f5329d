/*
 * Hosts a set of diagnostics handlers as a Windows service module. Main configures logging from a
 * file beside the assembly, then hands control to WindowsService.Run with DiagnosticsAgentService.
 * That service names the module and, in CreateModule, builds the handlers with their factory
 * dependencies. It then wraps them in a DiagnosticsModule that delegates messages to them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Modules.Diagnostics.Handlers.Command;
using Ralnovex.Agent.Modules.Diagnostics.Handlers.Counter;
using Ralnovex.Agent.Modules.Diagnostics.Handlers.Echo;
using Ralnovex.Agent.Modules.Diagnostics.Handlers.Host;
using Ralnovex.Agent.Modules.Diagnostics.Handlers.Logging;
using Ralnovex.Common.Utils;
using Ralnovex.Common.Utils.Adapters;
using Ralnovex.Common.Utils.Adapters.Diagnostics;
using Ralnovex.Common.Utils.Adapters.IO;
using Ralnovex.Common.Utils.Adapters.Threading;

namespace Ralnovex.Agent.Modules.Diagnostics.Handlers
{
    [ExcludeFromCodeCoverage]
    internal static class Program
    {
        private static void Main()
        {
            // The framework logs before this assembly does, so the configuration is read here. It is
            // watched, as a LogLevelRequest changes its levels.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ralnovex.Agent.Modules.Diagnostics.Handlers.log4net.config")));
            WindowsService.Run<DiagnosticsAgentService>();
        }
    }

    internal sealed class DiagnosticsAgentService : AgentModuleService
    {
        protected override ModuleName ModuleName
        {
            // The module name pairs the fixed text "Diagnostics" with Version, so the name changes
            // whenever the version does.
            get { return new ModuleName("Diagnostics", Version); }
        }

        /// <summary>
        /// Each call builds a new set of handler instances and a new module around them.
        /// </summary>
        protected override IAgentModule CreateModule(CancellationToken cancellationToken)
        {
            // The array order is the order handed to DelegatingAgentMessageHandler. Each entry
            // gets its own factory instances, so DirectoryInfoFactory and DateTimeFactory are each
            // created twice rather than shared.
            var handlers = new IAgentModule[]
            {
                new CommandHandler(new CommandlineProcessFactory(new ProcessFactory())),
                new LogHandler(new LogDirectoryInfo(new DirectoryInfoFactory(), new FileInfoFactory(), new FileStreamFactory(), new StreamReaderFactory()), new LogRepository()),
                new CounterHandler(),
                new EchoHandler(),
                new ClockDriftHandler(new DateTimeFactory()),
                new HostMetricsHandler(new HostInfoFactory(), new DirectoryInfoFactory(), new DateTimeFactory(), new DelayFactory()),
            };

            return new DiagnosticsModule(handlers);
        }
    }

    internal sealed class DiagnosticsModule : DelegatingAgentMessageHandler
    {
        /// <summary>
        /// Passes the handler list straight to the base class, which does the delegating.
        /// </summary>
        public DiagnosticsModule(IList<IAgentModule> handlers)
            : base(handlers)
        {
        }
    }
}

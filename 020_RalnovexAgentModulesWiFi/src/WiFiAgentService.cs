/*
 * Runs the WiFi agent as a Windows service. Main loads the log4net configuration from the
 * application config before it starts the service. Module creation reads the settings to build a
 * single WiFi handler, wrapped in a delegating module.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Modules.WiFi.Contracts;
using Ralnovex.Agent.Modules.WiFi.Handlers;
using Ralnovex.Agent.Modules.WiFi.Properties;
using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Modules.WiFi
{
    #region Entry point 
    [ExcludeFromCodeCoverage]
    static class Program
    {
        static void Main()
        {
            // Logging is configured first so that service start-up can already write log output.
            log4net.Config.XmlConfigurator.Configure();
            WindowsService.Run<WiFiAgentService>();
        }
    }
    #endregion

    #region WiFiAgentService class declaration

    [ExcludeFromCodeCoverage]
    public sealed class WiFiAgentService : AgentModuleService
    {
        protected override ModuleName ModuleName => new ModuleName(Constants.ModuleName, Version);

        protected override IAgentModule CreateModule(CancellationToken cancellationToken)
        {
            // Settings are read each time a module is created and passed on as values, so the
            // handler keeps whatever was read at that moment.
            var configurationInterval = Settings.Default.ConfigurationRequestInterval;
            var includeSimulatedData = Settings.Default.IncludeSimulatedData;

            var handlers = new IAgentModule[]
                           {
                               new WiFiHandler(configurationInterval, includeSimulatedData)
                           };

            return new WiFiModule(handlers);
        }
    }

    sealed class WiFiModule : DelegatingAgentMessageHandler
    {
        internal WiFiModule(System.Collections.Generic.IList<IAgentModule> handlers)
            : base(handlers)
        {
        }
    }

    #endregion
}

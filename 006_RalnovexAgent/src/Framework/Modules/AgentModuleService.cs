namespace Ralnovex.Agent.Framework.Modules
{
    using System;
    using System.Linq;

    using Ralnovex.Agent.Framework.Configuration;
    using Ralnovex.Agent.Messaging;
    using Ralnovex.Agent.Messaging.Msmq;
    using Ralnovex.Common.Messaging.Msmq;
    using Ralnovex.Common.Utils;
    using Ralnovex.Common.Utils.Parser;

    public abstract class AgentModuleService : ModuleService
    {
        /// <summary>
        ///  Parses the command line.
        /// </summary>
        /// <param name="args">
        ///  The command line arguments.
        /// </param>
        /// <returns>
        ///  The <see cref="CommandLine" /> object.
        /// </returns>
        protected sealed override CommandLine ParseCommandLine(string[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            var serviceSettings = new ServiceSettings(this.ModuleName);

            // If the arguments != The service name, use the command line from the registry
            if (args.Length < 2)
            {
                // If fewer than two arguments arrive and nothing is stored, the original arguments
                // are parsed as they are.
                var commandLine = serviceSettings.CommandLine;
                if (!string.IsNullOrEmpty(commandLine))
                {
                    // The stored line is split on single spaces, the reverse of the join below.
                    args = commandLine.Split(' ');
                }
            }
            else
            {
                // Store the command line so that a service can eventually be repaired.
                serviceSettings.CommandLine = string.Join(" ", args);
            }

            return CommandLineParser.Parse<AgentModuleServiceCommandLine>(args);
        }

        /// <summary>
        ///  Creates the module host factory.
        /// </summary>
        /// <returns>
        ///  The <see cref="IModuleHostFactory" />.
        /// </returns>
        protected sealed override IModuleHostFactory CreateModuleHostFactory()
        {
            // This cast relies on ParseCommandLine above, which is sealed and always produces this
            // type.
            var commandLine = (AgentModuleServiceCommandLine)this.CommandLine;

            var pathBuilderFactory = MsmqPathBuilderFactory.CreateAgentPathBuilderFactory();
            // The module's own address is built from the agent name given on the command line.
            var agentUri = AgentUri.CreateAgentUri(commandLine.AgentName, this.ModuleName);
            var queueFactory = MsmqFactory.Default;
            var configurationFactory = new ConfigurationFactory();

            var moduleHostFactory = new ModuleHostFactory(
                agentUri,
                pathBuilderFactory,
                queueFactory,
                configurationFactory);

            return moduleHostFactory;
        }
    }
}

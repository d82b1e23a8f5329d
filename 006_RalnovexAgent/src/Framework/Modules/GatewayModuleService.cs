/*
 * Module service for gateways. It parses command lines as GatewayModuleServiceCommandLine and
 * builds a module host factory from four parts: a gateway URI named after the local host, the
 * gateway MSMQ path builder, the default MSMQ factory and a new ConfigurationFactory. Both
 * overrides are sealed, so subclasses keep this wiring.
 */
using System;
using System.Net;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Messaging.Msmq;
using Ralnovex.Common.Messaging.Msmq;
using Ralnovex.Common.Utils;
using Ralnovex.Common.Utils.Parser;

namespace Ralnovex.Agent.Framework.Modules
{
    public abstract class GatewayModuleService : ModuleService
    {
        protected sealed override CommandLine ParseCommandLine(string[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            return CommandLineParser.Parse<GatewayModuleServiceCommandLine>(args);
        }

        protected sealed override IModuleHostFactory CreateModuleHostFactory()
        {
            // Dns.GetHostName supplies the local machine name, so the gateway identity follows the
            // host the service runs on.
            AgentUri agentUri = AgentUri.CreateGatewayUri(new GatewayName(Dns.GetHostName()), ModuleName);
            IMessageQueuePathBuilderFactory pathBuilderFactory = MsmqPathBuilderFactory.Gateway;
            MsmqFactory messsageQueueFactory = MsmqFactory.Default;
            var configFactory = new ConfigurationFactory();

            return new ModuleHostFactory(agentUri, pathBuilderFactory, messsageQueueFactory, configFactory);
        }
    }
}

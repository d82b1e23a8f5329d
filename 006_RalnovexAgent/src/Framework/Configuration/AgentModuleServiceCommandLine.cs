/*
 * Defines the start arguments for a module service, adding a required agent name to the upgrade
 * arguments of its base class. The constructors fill in the name and, optionally, the version
 * being upgraded from.
 */
using System;
using System.Configuration;

namespace Ralnovex.Agent.Framework.Configuration
{
    /// <summary>
    /// The start arguments the agent gives a module service: /agentName names the agent.
    /// </summary>
    public sealed class AgentModuleServiceCommandLine : UpgradeableServiceCommandLine
    {
        private const string KeyAgentName = "agentName";

        public AgentModuleServiceCommandLine()
        {
        }

        public AgentModuleServiceCommandLine(AgentName agentName)
        {
            AgentName = agentName;
        }

        public AgentModuleServiceCommandLine(AgentName agentName, Version upgradeFrom)
            : this(agentName)
        {
            UpgradeFrom = upgradeFrom;
        }

        /// <summary>
        /// IsRequired lets the configuration system reject an argument set that has no agent name.
        /// </summary>
        [ConfigurationProperty(KeyAgentName, IsRequired = true)]
        public AgentName AgentName
        {
            get { return (AgentName)this[KeyAgentName]; }
            set { this[KeyAgentName] = value; }
        }
    }
}

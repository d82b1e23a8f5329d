using System.Configuration;
using Ralnovex.Common.Utils.Adapters.Configuration;

namespace Ralnovex.Agent.Framework.Configuration
{
    /// <summary>
    /// The agent's name, set by activation, and how it runs its modules.
    /// </summary>
    [DefaultSectionName("AgentConfiguration")]
    public sealed class AgentConfigurationSection : ConfigurationSection
    {
        private const string KeyAgentName = "agentName";
        private const string KeyModuleBehaviors = "moduleBehaviors";

        [ConfigurationProperty(KeyAgentName)]
        public AgentName AgentName
        {
            get { return (AgentName)this[KeyAgentName]; }
            set { this[KeyAgentName] = value; }
        }

        [ConfigurationProperty(KeyModuleBehaviors)]
        public ModuleBehaviorCollection ModuleBehavior
        {
            get { return (ModuleBehaviorCollection)this[KeyModuleBehaviors]; }
        }

        public override bool IsReadOnly()
        {
            return false;
        }

        /// <summary>
        /// The section is always written whole, so that the values read from the file survive a
        /// save of the values set here.
        /// </summary>
        protected override string SerializeSection(ConfigurationElement parentElement, string name, ConfigurationSaveMode saveMode)
        {
            return base.SerializeSection(parentElement, name, ConfigurationSaveMode.Full);
        }
    }
}

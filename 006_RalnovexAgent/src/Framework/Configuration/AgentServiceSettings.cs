using System;

namespace Ralnovex.Agent.Framework.Configuration
{
    /// <summary>
    /// The agent service's own settings; StopModules tells the agent whether to stop its modules
    /// when it stops (true unless something, such as an uninstall, turns it off).
    /// </summary>
    public sealed class AgentServiceSettings : ServiceSettings, IAgentServiceSettings
    {
        public AgentServiceSettings(Version version)
            : base(Modules.ServiceInstallation.AgentName, version)
        {
        }

        public bool StopModules
        {
            get { return !(GetValue("StopModules") is int value) || value != 0; }
            set { SetValue("StopModules", value ? 1 : 0); }
        }
    }
}

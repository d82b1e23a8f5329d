using System.Collections.Generic;
using Ralnovex.Agent.Modules.Poller.Contracts;

namespace Ralnovex.Agent.Modules.Poller.Handlers.Lifetime
{
    /// <summary>
    /// Defines the responsiblities of a poller settings writer.
    /// </summary>
    public interface ISettingsWriter
    {
        /// <summary>
        /// Writes the poller configuration settings to the specified path.
        /// </summary>
        /// <param name="path">The path to write the settings to.</param>
        /// <param name="settings">The poller configuration settings to write.</param>
        void Write(string path, IEnumerable<ConfigurationSetting> settings);
    }
}

/*
 * Opens the executable's configuration, or the one in a named file, at a given user level and
 * wraps it as IConfiguration. Each call opens a new Configuration object.
 */
using System.Configuration;
using Ralnovex.Common.Utils.Adapters.Configuration;

namespace Ralnovex.Agent.Framework.Configuration {
    public sealed class ConfigurationFactory : IConfigurationFactory {
        public IConfiguration Create(ConfigurationUserLevel level) {
            return new ConfigurationAdapter(ConfigurationManager.OpenExeConfiguration(level));
        }

        public IConfiguration Create(string fileName, ConfigurationUserLevel level) {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = fileName };
            return new ConfigurationAdapter(ConfigurationManager.OpenMappedExeConfiguration(map, level));
        }
    }
}

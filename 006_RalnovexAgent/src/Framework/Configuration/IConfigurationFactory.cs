/*
 * Creates IConfiguration objects for a ConfigurationUserLevel, either without a file name or for a
 * specified file.
 */
using System.Configuration;
using Ralnovex.Common.Utils.Adapters.Configuration;

namespace Ralnovex.Agent.Framework.Configuration {
    public interface IConfigurationFactory {
        IConfiguration Create(ConfigurationUserLevel level);
        IConfiguration Create(string fileName, ConfigurationUserLevel level);
    }
}

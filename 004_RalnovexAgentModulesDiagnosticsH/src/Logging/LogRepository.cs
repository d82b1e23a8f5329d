/*
 * Finds the log4net configuration files of installed agent modules and wraps each in an unloaded
 * LogConfiguration, so callers must call Load before using one. Find is lazy: installations are
 * read and directories scanned only as the result is enumerated.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Logging
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Ralnovex.Agent.Adapters.Microsoft.Deployment;
    using Ralnovex.Agent.Framework.Modules;

    using log4net.Appender;
    using log4net.Config;

    internal sealed class LogRepository : ILogRepository
    {
        private readonly ServiceInstallationRepository serviceRepository;

        public LogRepository()
        {
            serviceRepository = new ServiceInstallationRepository(new ProductInstallationFactory());
        }
        
        /// <summary>
        /// A null or empty module matches every installation and every config file. Otherwise the
        /// installation name must match ignoring case, and the file path must contain the module
        /// name with matching case.
        /// </summary>
        public IEnumerable<ILogConfiguration> Find(string module)
        {
            var installations = serviceRepository.Read(true, AgentServiceTypes.Module, CancellationToken.None);

            foreach (var installation in installations)
            {
                if (string.IsNullOrEmpty(module) ||
                    installation.Name.Equals(module, StringComparison.OrdinalIgnoreCase))
                {
                    var paths = FindConfigs(installation.InstallLocation);
                    foreach (var path in paths.Where(f => string.IsNullOrEmpty(module) || f.Contains(module)))
                    {
                        yield return new LogConfiguration(path);
                    }
                }
            }
        }

        /// <summary>
        /// Searches every subdirectory for *.config files and keeps only those IsValidConfig
        /// accepts, so .config files without the expected log4net levels are dropped.
        /// </summary>
        private static IEnumerable<string> FindConfigs(string path)
        {
            var allFiles = Directory.GetFiles(path, "*.config", SearchOption.AllDirectories);

            foreach (var file in allFiles.Where(LogConfiguration.IsValidConfig))
            {
                yield return file;
            }
        }
    }
}

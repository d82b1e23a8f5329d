using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.ServiceProcess;
using WixToolset.Dtf.WindowsInstaller;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// Provides functions to uninstall an Agent module service.
    /// </summary>
    internal sealed class PackageUninstaller : IPackageUninstaller
    {
        private readonly IPackageInstaller installer;
        private readonly ModuleName module;
        private readonly IServiceManagerFactory serviceManagerFactory;
        private readonly IServiceInstallationRepository serviceRepository;
        private readonly Func<Version, IAgentServiceSettings> agentServiceSettingsFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageUninstaller"/> class.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="installer">
        /// Instance used to perform installation operations.
        /// </param>
        /// <param name="serviceManagerFactory">Instance used by this class to create <see
        /// cref="IServiceManager"/>s.</param>
        /// <param name="serviceRepository">Instance used by the class to read and update service
        /// installations.</param>
        /// <param name="agentServiceSettingsFactory">Creates the agent service settings for a version.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="module"/> is a <see langword="null" /> reference -or- <paramref name="installer" /> is a <see
        /// langword="null" /> reference -or- <paramref name="serviceManagerFactory" /> is a <see langword="null" />
        /// reference -or- <paramref name="serviceRepository" /> is a <see langword="null" /> reference.
        /// </exception>
        public PackageUninstaller(ModuleName module, IPackageInstaller installer, IServiceManagerFactory serviceManagerFactory, IServiceInstallationRepository serviceRepository, Func<Version, IAgentServiceSettings> agentServiceSettingsFactory)
        {
            this.module = module ?? throw new ArgumentNullException("module");
            this.installer = installer ?? throw new ArgumentNullException("installer");
            this.serviceManagerFactory = serviceManagerFactory ?? throw new ArgumentNullException("serviceManagerFactory");
            this.serviceRepository = serviceRepository ?? throw new ArgumentNullException("serviceRepository");
            this.agentServiceSettingsFactory = agentServiceSettingsFactory;
        }

        /// <summary>
        /// Uninstalls the specified module installation.
        /// </summary>
        /// <exception cref="InstallerException">
        /// <paramref name="module" /> is not installed.
        /// </exception>
        public void Uninstall(CancellationToken cancellationToken)
        {
            // Agent and module installations are both searched, so the agent itself can be
            // matched. A match needs both the name and the exact version.
            var installation = serviceRepository.Read(false, AgentServiceTypes.Agent | AgentServiceTypes.Module, System.Threading.CancellationToken.None)
                                                .FirstOrDefault(service => service.Name == module.Name && service.Version == module.Version);

            if (installation is null)
            {
                throw new InstallerException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "The module '{0}' cannot be uninstalled because it is not installed.",
                        module));
            }

            // The service is stopped before its package is removed.
            StopService(installation.ServiceType, cancellationToken);

            installer.Uninstall(installation.InstallerPath);
        }

        /// <summary>
        /// Only a single Agent or Module flag is accepted. Any other value, including both flags
        /// combined, throws InvalidEnumArgumentException.
        /// </summary>
        private void StopService(AgentServiceTypes serviceType, CancellationToken cancellationToken)
        {
            IServiceManager serviceManager;

            switch (serviceType)
            {
                case AgentServiceTypes.Agent:
                    // Settings are built for the version being uninstalled, not the running one.
                    var serviceSettings = agentServiceSettingsFactory(module.Version);

                    // Cleared on this version's settings before the agent service is stopped
                    // below.
                    serviceSettings.StopModules = false;

                    serviceManager = serviceManagerFactory.CreateAgentServiceManager(module.Version);

                    break;

                case AgentServiceTypes.Module:
                    serviceManager = serviceManagerFactory.CreateModuleServiceManager(module);
                    break;

                default:
                    throw new InvalidEnumArgumentException("serviceType", (int)serviceType, typeof(AgentServiceTypes));
            }

            using (serviceManager)
            {
                // Wait for the service to stop; kill it if the wait is cancelled.
                try
                {
                    // Cancellation is not passed on. After the kill, Uninstall goes on to remove
                    // the package.
                    serviceManager.Stop(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    serviceManager.Kill();
                }
            }
        }
    }
}

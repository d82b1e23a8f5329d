using System;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.ServiceProcess;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// Creates instances of the <see cref="IPackageUpdater"/> interface.
    /// </summary>
    internal sealed class PackageUpdaterFactory : IPackageUpdaterFactory
    {
        private readonly AgentName agentName;
        private readonly IPackageInstaller installer;
        private readonly IServiceInstallationRepository serviceRepository;
        private readonly IServiceManagerFactory serviceManagerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageUpdaterFactory"/> class.
        /// </summary>
        public PackageUpdaterFactory(AgentName agentName)
            : this(
                agentName,
                new PackageInstaller(),
                new ServiceInstallationRepository(new Adapters.Microsoft.Deployment.ProductInstallationFactory()),
                new ServiceManagerFactory())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageUpdaterFactory"/> class.
        /// </summary>
        /// <param name="agentName">Name of the agent.</param>
        /// <param name="installer">The installer.</param>
        /// <param name="serviceRepository">The service repository.</param>
        /// <param name="serviceManagerFactory">The service manager factory.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="agentName"/> is a <see langword="null"/> reference -or- <paramref name="installer"/> is a <see langword="null" /> reference -or- <paramref name="serviceRepository"/> is a <see
        /// langword="null"/> reference -or- <paramref name="serviceManagerFactory"/> is a <see
        /// langword="null"/> reference.
        /// </exception>
        internal PackageUpdaterFactory(AgentName agentName, IPackageInstaller installer,
                                       IServiceInstallationRepository serviceRepository,
                                       IServiceManagerFactory serviceManagerFactory)
        {
            if (agentName == null)
            {
                throw new ArgumentNullException("agentName");
            }

            if (installer == null)
            {
                throw new ArgumentNullException("installer");
            }

            if (serviceRepository == null)
            {
                throw new ArgumentNullException("serviceRepository");
            }

            if (serviceManagerFactory == null)
            {
                throw new ArgumentNullException("serviceManagerFactory");
            }

            this.agentName = agentName;
            this.installer = installer;
            this.serviceRepository = serviceRepository;
            this.serviceManagerFactory = serviceManagerFactory;
        }

        /// <summary>
        /// Creates the package updater.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>A <see cref="IPackageUpdater"/> instance that can be used to update the package located at <paramref name="path"/>.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<paramref name="path"/> is a <see langword="null"/> reference.</exception>
        /// <exception cref="ArgumentException">
        /// 	<paramref name="path"/>is a empty string.</exception>
        public IPackageUpdater Create(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (path.Length == 0)
            {
                throw new ArgumentException("path is a empty string.", "path");
            }

            // The package is read here to choose its type, and the chosen updater reads it again.
            var productName = installer.GetProductName(path);

            // Module names are checked before agent names. A package that matches neither throws
            // NotSupportedException.
            if (ModulePackageUpdater.IsModulePackage(productName))
            {
                return new ModulePackageUpdater(installer, path, agentName, serviceManagerFactory, serviceRepository);
            }

            if (AgentPackageUpdater.IsAgentPackage(productName))
            {
                var settingsCopier = new AgentSettingsCopier();
                // The settings factory builds agent settings for whichever old version the updater
                // passes in.
                return new AgentPackageUpdater(installer, path, serviceManagerFactory, serviceRepository, settingsCopier, oldVersion => new AgentServiceSettings(oldVersion));
            }

            throw new NotSupportedException("Package type not supported: " + productName);
        }

        /// <summary>
        /// Builds an uninstaller for the exact module name and version. Throws
        /// ArgumentNullException on null.
        /// </summary>
        public IPackageUninstaller CreateUninstaller(ModuleName moduleName)
        {
            if (moduleName == null)
            {
                throw new ArgumentNullException("moduleName");
            }

            // The settings factory is used only when the matched installation is the agent itself.
            return new PackageUninstaller(moduleName, installer, serviceManagerFactory, serviceRepository, version => new AgentServiceSettings(version));
        }
    }
}

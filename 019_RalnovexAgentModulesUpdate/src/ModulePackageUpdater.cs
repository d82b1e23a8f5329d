using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.ServiceProcess;
using Ralnovex.Common.Utils;
using log4net;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// Updates the module service and preserves settings. The installation is verified by starting
    /// the service and monitoring if it stays alive during a timeout. Failed installations will be
    /// rolled back.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
        Justification = "What are you going to do?")]
    internal sealed class ModulePackageUpdater : PackageUpdater
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Matches a whole MSI product name such as "Ralnovex Agent Update Module" and captures
        /// "Update". The captured name must be one run of word characters, so a name with a space
        /// in it does not match.
        /// </summary>
        private static readonly Regex moduleNameRegex = new Regex("^Ralnovex Agent (\\w+) Module$",
                                                                   RegexOptions.Compiled);

        private readonly Version actualOldVersion;
        private readonly AgentName agentName;
        private readonly Version oldVersion;
        private readonly ModuleName module;
        private readonly IServiceInstallationRepository serviceRepository;
        private readonly IServiceManagerFactory serviceManagerFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModulePackageUpdater"/> class.
        /// </summary>
        /// <param name="installer">The installer.</param>
        /// <param name="path">The path.</param>
        /// <param name="agentName">Name of the agent.</param>
        /// <param name="serviceManagerFactory">Instance used by this class to create <see
        /// cref="IServiceManager"/>s.</param>
        /// <param name="serviceRepository">Instance used by the class to read and update service
        /// installations.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="installer"/> is a <see langword="null"/> reference -or- <paramref name="path"/> is a <see
        /// langword="null"/> reference -or- <paramref name="agentName"/> is a <see langword="null"/> reference -or- <paramref name="serviceManagerFactory"/> is a <see langword="null"/> reference -or- <paramref name="serviceRepository"/> is a <see langword="null"/> reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="path"/> is a empty string -or- <paramref name="path"/> does not point to an
        /// Windows Installer (.msi) file.
        /// </exception>
        public ModulePackageUpdater(IPackageInstaller installer, string path, AgentName agentName, IServiceManagerFactory serviceManagerFactory, IServiceInstallationRepository serviceRepository)
            : base(installer, path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (path.Length == 0)
            {
                throw new ArgumentException("");
            }

            if (agentName == null)
            {
                throw new ArgumentNullException("agentName");
            }

            if (serviceManagerFactory == null)
            {
                throw new ArgumentNullException("serviceManagerFactory");
            }

            if (serviceRepository == null)
            {
                throw new ArgumentNullException("serviceRepository");
            }

            this.agentName = agentName;

            // NewVersion is already set here because the base constructor reads it from the
            // package first. That read also rejects a path that is not a valid package.
            module = new ModuleName(GetPackageModuleName(path, installer), NewVersion);
            this.serviceManagerFactory = serviceManagerFactory;
            this.serviceRepository = serviceRepository;

            // Collects every installed module with this name. Only the first one's version is used
            // below.
            var oldInstallations = serviceRepository.Read(true, AgentServiceTypes.Module, System.Threading.CancellationToken.None)
                                                    .Where(s => s.Name == module.Name)
                                                    .ToList();

            // ZeroVersion means nothing is installed. It makes the base class skip stopping,
            // uninstalling and restarting an old service.
            actualOldVersion = oldInstallations.Count == 0 ? ZeroVersion : oldInstallations[0].Version;

            // For the "Update" module (the name UpdateAgentService reports), OldVersion is forced
            // to ZeroVersion. The update then never stops, uninstalls or restarts the old version
            // of this module. actualOldVersion still holds the real version for the equality check
            // and the upgrade command line.
            oldVersion = module.Name == "Update" ? ZeroVersion : actualOldVersion;
        }

        /// <summary>
        /// The old version of the product being updated.
        /// </summary>
        public override Version OldVersion => oldVersion;

        /// <summary>
        /// Product name.
        /// </summary>
        public override string ProductName => module.Name;

        /// <summary>
        /// Gets the module name from an Agent module installation package's MSI product name.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <returns>The module name of module agent product.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="productName"/> is a <see langword="null"/> reference.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="productName"/> does not contain a module name.
        /// </exception>
        public static string GetPackageModuleName(string productName)
        {
            if (productName == null)
            {
                throw new ArgumentNullException("productName");
            }

            var match = moduleNameRegex.Match(productName);

            if (!match.Success)
            {
                throw new InvalidOperationException(
                    "The MSI package product name does not contain a module name: " + productName);
            }

            // Group 1 is the only capture in moduleNameRegex.
            var moduleName = match.Groups[1].Value;

            return moduleName;
        }

        /// <summary>
        /// Determines whether msi package product name is a Agent module package.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <returns>
        /// <see langword="true"/> if the msi package is a Agent module package, otherwise <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="productName"/> is a <see langword="null"/> reference.
        /// </exception>
        public static bool IsModulePackage(string productName)
        {
            if (productName == null)
            {
                throw new ArgumentNullException("productName");
            }

            var match = moduleNameRegex.Match(productName);

            return match.Success;
        }

        /// <summary>
        /// Gets the service manager.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>The service manager responsible for controlling the service belonging to this product updater.</returns>
        protected internal override IServiceManager GetServiceManager(Version version)
        {
            // Same module name, but bound to the requested version, so the old and new services
            // are controlled separately.
            var moduleName = new ModuleName(module.Name, version);

            return serviceManagerFactory.CreateModuleServiceManager(moduleName);
        }

        /// <summary>
        /// Gets the cached installer path.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>The path of the cached installer, or <see langword="null"/> if the version is not installed.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="version"/> is a <see langword="null"/> reference.</exception>
        protected internal override string GetCachedInstallerPath(Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            // Yields null when no installation of this module has exactly this version. The base
            // Uninstall then only logs a warning.
            var installation = serviceRepository.Read(false, AgentServiceTypes.Module, System.Threading.CancellationToken.None)
                                                .FirstOrDefault(s => s.Name == module.Name && s.Version == version);

            if (installation is object)
            {
                return installation.InstallerPath;
            }

            return null;
        }

        /// <summary>
        /// Gets a collection of additional installer properties used for update.
        /// </summary>
        /// <returns>
        /// A collection of <see cref="InstallerProperty"/> objects that describes MSI properties that should
        /// be used durint the installation of this product.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate",
            Justification = "This methods can throw exceptions - so it can't be a property.")]
        protected internal override IEnumerable<InstallerProperty> GetInstallProperties()
        {
            // Null when neither the module nor the agent installation is found. No install-folder
            // property is passed then.
            var installPath = GetInstallPath();

            if (installPath != null)
            {
                return new[] {InstallerProperty.CreateInstallFolderProperty(installPath)};
            }

            return new InstallerProperty[0];
        }

        /// <summary>
        /// Gets the command line used to start the service.
        /// </summary>
        /// <param name="upgrading">if set to <see langword="true"/> the command line will include a "<c>--Upgrade
        /// version</c>"-parameter.</param>
        /// <returns>The command line used to start the service.</returns>
        protected internal override CommandLine GetCommandLine(bool upgrading)
        {
            // Uses actualOldVersion rather than OldVersion, so the Update module is given its real
            // previous version even though its OldVersion is zero.
            var result = upgrading ? new Framework.Configuration.AgentModuleServiceCommandLine(agentName, actualOldVersion)
                                   : new Framework.Configuration.AgentModuleServiceCommandLine(agentName);

            return result;
        }

        private string GetInstallPath()
        {
            // Looks up the old version's location so the new version is installed into the same
            // folder.
            var installation = serviceRepository.Read(false, AgentServiceTypes.Module, System.Threading.CancellationToken.None)
                                                .FirstOrDefault(s => s.Name == module.Name && s.Version == actualOldVersion);

            if (installation is object)
            {
                return installation.InstallLocation;
            }

            // Fallback: The module is missing from the repository. Get the installation folder for the agent instead.
            var agentInstallation = serviceRepository.Read(true, AgentServiceTypes.Agent, System.Threading.CancellationToken.None)
                                                     .FirstOrDefault();

            if (agentInstallation is object)
            {
                return agentInstallation.InstallLocation;
            }

            return null;
        }

        private static string GetPackageModuleName(string path, IPackageInstaller installer)
        {
            var productName = installer.GetProductName(path);

            return GetPackageModuleName(productName);
        }

        /// <summary>
        /// Checks if this product is installed and check if installation should run.
        /// </summary>
        protected override void ValidateInstallationRequired()
        {
            log.Info("Updating package:");
            log.InfoFormat("  Product: {0}", ProductName);
            log.InfoFormat("  New Version: {0}", NewVersion);
            log.InfoFormat("  Old Version: {0}", actualOldVersion);

            // Compares against actualOldVersion. For the Update module OldVersion is zero, so the
            // base check would never match and a reinstall of the same version would not be
            // refused.
            if (NewVersion == actualOldVersion)
            {
                log.InfoFormat("Installation of package not required: '{0} {1}'.", ProductName, NewVersion);

                // Thrown before the try block in Update, so no rollback follows.
                throw new UpdateVersionException(NewVersion, actualOldVersion);
            }
        }
    }
}

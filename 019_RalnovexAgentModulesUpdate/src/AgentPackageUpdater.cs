/*
 * Supplies the agent-specific parts that the PackageUpdater base class asks for: the service
 * manager, the cached installer path, the install properties and the command line. The constructor
 * reads the installed agent once and keeps it in oldInstallation. OldVersion, the install folder
 * property and Verify all read from that snapshot, so an agent installed after construction is not
 * seen. Verify copies the old settings to the new version and clears the old version's StopModules
 * before running the base check, and sets it back if that check throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.ServiceProcess;
using Ralnovex.Agent.Modules.Update.Messages;
using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// Updates the agent service. The new version gets the old version's settings, and the old
    /// version is told not to stop the modules when it is stopped, so that they run on under the new
    /// agent.
    /// </summary>
    internal sealed class AgentPackageUpdater : PackageUpdater
    {
        /// <summary>
        /// The name the agent's installation has among the modules.
        /// </summary>
        private const string AgentProductName = "Agent";
        /// <summary>
        /// Built once from the repository's agent name pattern and shared by every IsAgentPackage
        /// call; Compiled makes the first use slower so that later matches run faster.
        /// </summary>
        private static readonly Regex agentNameRegex = new Regex(ServiceInstallationRepository.AgentProductNamePattern, RegexOptions.Compiled);

        private readonly IServiceManagerFactory serviceManagerFactory;
        private readonly IServiceInstallationRepository serviceRepository;
        private readonly AgentSettingsCopier settingsCopier;
        private readonly Func<Version, AgentServiceSettings> settingsFactory;
        /// <summary>
        /// The first agent installation found when the updater was built, or null when there was
        /// none; it is never read again.
        /// </summary>
        private readonly ServiceInstallation oldInstallation;

        public AgentPackageUpdater(IPackageInstaller installer, string path, IServiceManagerFactory serviceManagerFactory, IServiceInstallationRepository serviceRepository, AgentSettingsCopier settingsCopier, Func<Version, AgentServiceSettings> settingsFactory)
            : base(installer, path)
        {
            this.serviceManagerFactory = serviceManagerFactory ?? throw new ArgumentNullException("serviceManagerFactory");
            this.serviceRepository = serviceRepository ?? throw new ArgumentNullException("serviceRepository");
            this.settingsCopier = settingsCopier ?? throw new ArgumentNullException("settingsCopier");
            this.settingsFactory = settingsFactory ?? throw new ArgumentNullException("settingsFactory");

            oldInstallation = serviceRepository.Read(true, AgentServiceTypes.Agent, CancellationToken.None).FirstOrDefault();
        }

        /// <summary>
        /// With no installed agent this is ZeroVersion, which makes Verify skip copying the
        /// settings and changing the flag.
        /// </summary>
        public override Version OldVersion => oldInstallation?.Version ?? ZeroVersion;

        public override string ProductName => AgentProductName;

        /// <summary>
        /// Determines whether the msi package product name is the agent service's.
        /// </summary>
        public static bool IsAgentPackage(string productName)
        {
            if (productName == null) throw new ArgumentNullException("productName");

            return agentNameRegex.IsMatch(productName);
        }

        protected internal override IServiceManager GetServiceManager(Version version)
        {
            return serviceManagerFactory.CreateAgentServiceManager(version);
        }

        protected internal override string GetCachedInstallerPath(Version version)
        {
            // Looks among the installations read with false, unlike the constructor's true, for
            // one whose version equals the given one exactly; the result is null when none
            // matches.
            return serviceRepository.Read(false, AgentServiceTypes.Agent, CancellationToken.None)
                                    .FirstOrDefault(installation => installation.Version == version)?.InstallerPath;
        }

        protected internal override IEnumerable<InstallerProperty> GetInstallProperties()
        {
            // Reinstalls into the folder the old agent uses, so an upgrade keeps its location;
            // with no old agent, no property is passed.
            return oldInstallation != null
                ? new[] { InstallerProperty.CreateInstallFolderProperty(oldInstallation.InstallLocation) }
                : new InstallerProperty[0];
        }

        protected internal override CommandLine GetCommandLine(bool upgrading)
        {
            // The upgrading flag is not used: an install and an upgrade get the same command line.
            return new AgentServiceCommandLine();
        }

        protected internal override void Verify(UpdateTimeout timeout, CancellationToken cancellationToken)
        {
            // Runs only when there is an installed agent to upgrade from, for example OldVersion
            // 2.1 against ZeroVersion; a first install has no settings to copy.
            if (OldVersion > ZeroVersion)
            {
                settingsCopier.Copy(OldVersion, NewVersion);
                // Set before the base check because the catch below only restores this flag, so it
                // must already be changed when that check throws.
                settingsFactory(OldVersion).StopModules = false;
            }

            try
            {
                base.Verify(timeout, cancellationToken);
            }
            catch
            {
                // The update is rolled back and the old agent started again: when it stops, it
                // stops its modules again.
                if (OldVersion > ZeroVersion)
                {
                    settingsFactory(OldVersion).StopModules = true;
                }

                // The original exception reaches the caller after the flag is restored.
                throw;
            }
        }
    }
}

using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.ServiceProcess;
using Ralnovex.Agent.Modules.Update.Messages;
using Xunit;

namespace Ralnovex.Agent.Modules.Update.Tests
{
    /// <summary>
    /// A module's update as the Update module runs it: the updater that PackageUpdaterFactory
    /// chooses for a package, over the Windows Installer and service manager stand-ins, with the
    /// Proxy module installed and running as the old version.
    /// </summary>
    public sealed class PackageUpdaterTests : IDisposable
    {
        private static readonly AgentName agent = new AgentName("ABC234");
        private readonly ServiceManagerFactory services = new ServiceManagerFactory();
        private readonly string old;

        public PackageUpdaterTests()
        {
            // The real Proxy program is used so that its service starts and keeps running.
            old = Packages.Install("Proxy", "8.2.0.0", Packages.ProxyProgram);
            using (var service = services.CreateModuleServiceManager(new ModuleName("Proxy", new Version(8, 2, 0, 0))))
            {
                service.Start(new AgentModuleServiceCommandLine(agent), CancellationToken.None);
            }
        }

        private ServiceControllerStatus Status(string version)
        {
            using (var service = services.CreateModuleServiceManager(new ModuleName("Proxy", new Version(version))))
            {
                return service.Status;
            }
        }

        [Fact]
        public void AModuleIsUpdatedAndItsOldVersionRemoved()
        {
            var package = Packages.Build("Proxy", "8.3.0.0", Packages.ProxyProgram);
            var updater = new PackageUpdaterFactory(agent).Create(package);
            Assert.Equal(new Version(8, 2, 0, 0), updater.OldVersion);

            updater.Update(new UpdateTimeout(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1)), CancellationToken.None);

            Assert.Equal(ServiceControllerStatus.Running, Status("8.3.0.0"));
            Assert.False(Packages.IsInstalled(old));
            // The old module folder, named after the module and its version, must be gone once the
            // old product is removed.
            Assert.False(Directory.Exists(Path.Combine(Packages.InstallFolder, "Modules", "Proxy-8.2.0.0")));
            Assert.True(File.Exists(Path.Combine(Packages.InstallFolder, "Modules", "Proxy-8.3.0.0", "Ralnovex.Agent.Modules.Proxy.exe")));
            // The same version again is refused before anything is installed.
            Assert.Throws<UpdateVersionException>(() => new PackageUpdaterFactory(agent).Create(package).Update(UpdateTimeout.Default, CancellationToken.None));
        }

        [Fact]
        public void ANewVersionWhoseServiceDoesNotStartIsRolledBack()
        {
            // Its program is no program: the service stops as it starts.
            var package = Packages.Build("Proxy", "8.5.0.0");
            var updater = new PackageUpdaterFactory(agent).Create(package);

            Assert.ThrowsAny<Exception>(() => updater.Update(new UpdateTimeout(TimeSpan.FromMinutes(1), TimeSpan.FromSeconds(20), TimeSpan.FromMinutes(1)), CancellationToken.None));

            // Rollback means the new product is uninstalled and the old one is installed and
            // running again.
            Assert.False(Packages.IsInstalled(Packages.ProductCode(package)));
            Assert.True(Packages.IsInstalled(old));
            Assert.Equal(ServiceControllerStatus.Running, Status("8.2.0.0"));
        }

        [Fact]
        public void AFailedAgentUpdateHasTheOldAgentStopItsModulesAgain()
        {
            // Both versions have the agent's configuration, and neither a program that runs.
            var configuration = Packages.Built("021_RalnovexAgentService", "Ralnovex.Agent.Service.exe.config");
            foreach (var version in new[] { "8.2.0.0", "8.4.0.0" })
            {
                // The configuration goes into the folders Build uses for these versions, beside
                // the module.exe it writes there; CreateDirectory returns the folder whether or
                // not it already exists.
                File.Copy(configuration, Path.Combine(Directory.CreateDirectory(Path.Combine(Packages.Root, "Agent-" + version)).FullName, "module.exe.config"));
            }

            Packages.Install("Agent", "8.2.0.0");
            var updater = new PackageUpdaterFactory(agent).Create(Packages.Build("Agent", "8.4.0.0"));

            Assert.ThrowsAny<Exception>(() => updater.Update(new UpdateTimeout(TimeSpan.FromMinutes(1), TimeSpan.FromSeconds(20), TimeSpan.FromMinutes(1)), CancellationToken.None));

            // The old agent's settings must tell it to stop its modules again after the failed
            // update.
            Assert.True(new AgentServiceSettings(new Version(8, 2, 0, 0)).StopModules);
        }

        public void Dispose()
        {
            // Uninstall does nothing when the package is not installed, so tests that never
            // installed the agent need no special case.
            Packages.Uninstall("Agent", "8.2.0.0");
            foreach (var version in new[] { "8.2.0.0", "8.3.0.0" })
            {
                if (Packages.IsInstalled("Proxy", version))
                {
                    // The service of each installed Proxy is stopped before its package is
                    // uninstalled.
                    using (var service = services.CreateModuleServiceManager(new ModuleName("Proxy", new Version(version))))
                    {
                        service.Stop(CancellationToken.None);
                    }

                    Packages.Uninstall("Proxy", version);
                }
            }
        }
    }
}

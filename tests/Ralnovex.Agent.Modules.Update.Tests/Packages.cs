using System;
using System.Diagnostics;
using System.IO;
using WixToolset.Dtf.WindowsInstaller;

// The tests share one registry and one install folder, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ralnovex.Agent.Modules.Update.Tests
{
    /// <summary>
    /// A private registry for this test run, and module packages built by stubs/package.sh and
    /// installed through the Windows Installer stand-in, as install.sh builds and installs them.
    /// </summary>
    internal static class Packages
    {
        private static readonly Lazy<string> root = new Lazy<string>(() =>
        {
            var folder = Path.Combine(Path.GetTempPath(), "ralnovex-update-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            // MSMQ, installed by stubs/msmq-setup.sh, for the modules that run as services.
            Environment.SetEnvironmentVariable("MSMQ_ROOT", Path.Combine(folder, "msmq"));
            Run(Path.Combine(Stubs, "msmq-setup.sh"), string.Empty);
            return folder;
        });

        internal static string Root => root.Value;

        internal static string InstallFolder => Path.Combine(Root, "Agent");

        private static string Stubs => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs");

        /// <summary>
        /// The Proxy module's program in its build folder.
        /// </summary>
        internal static string ProxyProgram => Built("016_RalnovexAgentModulesProxy", "Ralnovex.Agent.Modules.Proxy.exe");

        /// <summary>
        /// A file in the build folder of a project of the solution, in this build's configuration.
        /// </summary>
        internal static string Built(string project, string file) => Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "../../../../..", project, "bin",
            new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", file));

        /// <summary>
        /// Builds the package of a module (by default one whose program is a file of its own) with
        /// stubs/package.sh and installs it into the install folder; returns its product code.
        /// </summary>
        internal static string Install(string name, string version, string program = null)
        {
            var package = Build(name, version, program);
            Installer.InstallProduct(package, $"INSTALLFOLDER=\"{InstallFolder}\"");
            return ProductCode(package);
        }

        internal static string Build(string name, string version, string program = null)
        {
            var folder = Path.Combine(Root, name + "-" + version);
            Directory.CreateDirectory(folder);
            if (program == null)
            {
                program = Path.Combine(folder, "module.exe");
                File.WriteAllText(program, name + " " + version);
            }

            var package = PackagePath(name, version);
            Run(Path.Combine(Stubs, "package.sh"), $"{name} {version} \"{program}\" \"{package}\"");
            return package;
        }

        /// <summary>
        /// Uninstalls the module's package built by Build, when it is installed.
        /// </summary>
        internal static void Uninstall(string name, string version)
        {
            if (IsInstalled(name, version))
            {
                Installer.InstallProduct(PackagePath(name, version), "REMOVE=ALL");
            }
        }

        internal static bool IsInstalled(string name, string version)
        {
            var package = PackagePath(name, version);
            return File.Exists(package) && IsInstalled(ProductCode(package));
        }

        private static string PackagePath(string name, string version)
        {
            return Path.Combine(Root, name + "-" + version, "package.msi");
        }

        internal static string ProductCode(string package)
        {
            using (var session = Installer.OpenPackage(package, true))
            {
                return session.GetProductProperty("ProductCode");
            }
        }

        internal static bool IsInstalled(string productCode)
        {
            return new ProductInstallation(productCode).IsInstalled;
        }

        private static void Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(program + " failed: " + error);
                }
            }
        }
    }
}

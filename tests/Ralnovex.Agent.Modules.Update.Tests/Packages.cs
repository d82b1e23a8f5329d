using System;
using System.Diagnostics;
using System.IO;
using WixToolset.Dtf.WindowsInstaller;

// The tests share one registry and one install folder, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ralnovex.Agent.Modules.Update.Tests
{
    /// <summary>
    /// A private registry for this test run, and module packages built with wixl from
    /// stubs/module.wxs (the package install.sh builds) and installed through the Windows Installer
    /// stand-in, as install.sh installs them.
    /// </summary>
    internal static class Packages
    {
        private static readonly Lazy<string> root = new Lazy<string>(() =>
        {
            var folder = Path.Combine(Path.GetTempPath(), "ralnovex-update-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            Directory.CreateDirectory(folder);
            return folder;
        });

        internal static string Root => root.Value;

        internal static string InstallFolder => Path.Combine(Root, "Agent");

        /// <summary>
        /// Builds the package of a module whose program is a file of its own and installs it into
        /// the install folder; returns its product code.
        /// </summary>
        internal static string Install(string name, string version)
        {
            var source = Path.Combine(Root, name + "-" + version);
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "module.exe"), name + " " + version);
            File.WriteAllText(Path.Combine(source, "files.wxs"), "<Wix xmlns=\"http://schemas.microsoft.com/wix/2006/wi\"><Fragment><ComponentGroup Id=\"Files\" /></Fragment></Wix>");
            var code = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
            var wxs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/module.wxs");
            Run(source, "wixl", $"-D Name={name} -D Version={version} -D ProductCode={code} -D UpgradeCode={{{Guid.NewGuid()}}} -D Source=. -D Program=module.exe -o package.msi \"{wxs}\" files.wxs");
            Installer.InstallProduct(Path.Combine(source, "package.msi"), $"INSTALLFOLDER=\"{InstallFolder}\"");
            return code;
        }

        internal static bool IsInstalled(string productCode)
        {
            return new ProductInstallation(productCode).IsInstalled;
        }

        private static void Run(string folder, string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, WorkingDirectory = folder, RedirectStandardError = true }))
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

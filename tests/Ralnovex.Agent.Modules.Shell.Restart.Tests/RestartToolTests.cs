/*
 * Installs the Proxy program as a Windows service in a private registry under a fresh temp folder,
 * by running a csharp script in a child process, then checks what constructing RestartTool does to
 * that service. The test expects the service to be running under a new process id, files matching
 * the log pattern to be gone, and the stored command line to carry the new agent name. The
 * environment variables are set before the child starts, so the child writes into this folder's
 * registry. Dispose deletes the whole folder, so the test waits for the service process to exit
 * first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using log4net;
using Ralnovex.Agent.Framework.ServiceProcess;
using Xunit;

namespace Ralnovex.Agent.Modules.Shell.Restart.Tests
{
    public class RestartToolTests : IDisposable
    {
        private const string ServiceName = "HL.Agent.Proxy-8.2.0.0";
        /// <summary>
        /// A new folder per test instance, so the registry, MSMQ root and cache of one run are not
        /// shared with another run; Dispose removes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralnovex-restart-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// MSMQ's stand-in and the Proxy module installed as a service, by a process of its own as
        /// an installer would.
        /// </summary>
        public RestartToolTests()
        {
            // Set in this process before Process.Start, so the child inherits them and writes into
            // this folder's registry rather than Mono's default location.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            Environment.SetEnvironmentVariable("MSMQ_ROOT", Path.Combine(folder, "msmq"));
            Directory.CreateDirectory(Path.Combine(folder, "msmq", "hl-agent"));
            var program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ralnovex.Agent.Modules.Proxy.exe");
            var script = Path.Combine(folder, "install.cs");
            File.WriteAllText(script,
                "Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\MSMQ\\Parameters\", \"CurrentBuild\", \"6.3.9600\");\n" +
                $"Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\{ServiceName}\", \"ImagePath\", @\"{program}\");\n");
            using (var install = Process.Start(new ProcessStartInfo("csharp", script) { UseShellExecute = false }))
            {
                // Waiting ensures the ImagePath value is written before the test builds a
                // ServiceController for the service name.
                install.WaitForExit();
            }
        }

        [Fact]
        public void RestartStopsDeletesAndStartsTheServiceAgain()
        {
            var leftover = Path.Combine(folder, "cache", "old.log");
            Directory.CreateDirectory(Path.GetDirectoryName(leftover));
            File.WriteAllText(leftover, "stale");
            using (var service = new ServiceController(ServiceName))
            {
                // Started with the old agent name XYZ789, so that afterwards the stored command
                // line can be seen to carry ABC234 while keeping /debugger-.
                service.Start(new[] { "/agentName", "XYZ789", "/debugger-" });
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                // Captured before the restart; the comparison afterwards shows that a new process
                // was started, not that the old one kept running.
                var before = RunningProcess();

                // The restart happens inside the constructor; the pattern points at the cache
                // folder, so old.log matches and is expected to be deleted.
                new RestartTool("ABC234", "Proxy", new Version(8, 2, 0, 0), Path.Combine(folder, "cache", "*.log"), new ServiceManagerFactory(), LogManager.GetLogger("Command"));

                Assert.Equal(ServiceControllerStatus.Running, service.Status);
                Assert.NotEqual(before, RunningProcess());
                Assert.False(File.Exists(leftover));
                Assert.Equal("/agentName ABC234 /debugger-", new Ralnovex.Agent.Framework.Configuration.ServiceSettings("Proxy", new Version(8, 2, 0, 0)).CommandLine);

                var last = RunningProcess();
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));

                // The service reports Stopped before its process has ended and let go of the folder.
                try
                {
                    // Waits up to 30 seconds; GetProcessById throws ArgumentException when no
                    // process has that id.
                    Process.GetProcessById(last).WaitForExit(30000);
                }
                catch (ArgumentException)
                {
                    // It has ended already.
                }
            }
        }

        private static int RunningProcess()
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName))
            {
                // Reads the ProcessId value stored under the service's key in the private
                // registry.
                return (int)key.GetValue("ProcessId");
            }
        }

        public void Dispose()
        {
            // The recursive delete relies on the test having waited for the service process to
            // exit, since a live process may still hold files here.
            Directory.Delete(folder, true);
        }
    }
}

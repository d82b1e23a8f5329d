/*
 * Fakes module installations in the private registry and starts a `ModuleController` over them. It
 * then checks that only the newest version of the matching product's service runs, and that
 * stopping the modules stops it. The constructor purges the agent queue, which also sets up the
 * private registry and queue folder before any registry access. `Install` writes the installer's
 * registry values from a separate process, and the controller then reads them through its
 * installation repository.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Ralnovex.Agent.Adapters.Microsoft.Deployment;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Messaging.Msmq;
using Ralnovex.Agent.Messaging.Serialisation;
using Ralnovex.Common.Messaging.Msmq;
using Xunit;

namespace Ralnovex.Agent.Tests
{
    public class ModuleControllerTests
    {
        /// <summary>
        /// Root key for installer product entries. Each module gets its own product subkey under
        /// it.
        /// </summary>
        private const string Products = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\Products\";
        /// <summary>
        /// Root key for service definitions. A service's `ImagePath` points at the program it runs.
        /// </summary>
        private const string Services = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\";

        public ModuleControllerTests()
        {
            // `Clear` reads `Root`, which sets `MONO_REGISTRY_PATH` the first time. This must
            // happen before anything touches the registry.
            QueueEnvironment.Clear();
        }

        /// <summary>
        /// What a module's installer records, the product and its service running the program,
        /// written by a process of its own as an installer does: Mono's registry does not merge
        /// values that several processes write to one key.
        /// </summary>
        private static void Install(params (string Product, string Version, string Service, string Program)[] modules)
        {
            var script = new StringBuilder();
            foreach (var module in modules)
            {
                // A new GUID per module keeps two versions of one product in separate keys, so
                // neither overwrites the other.
                var product = Products + "{" + Guid.NewGuid() + "}";
                var values = new[]
                {
                    (product, "ProductName", module.Product), (product, "VersionString", module.Version), (product, "Publisher", "belvoLio"),
                    (product, "InstallDate", "20261201"), (product, "InstallLocation", Path.GetDirectoryName(module.Program)),
                    (product, "LocalPackage", module.Program), (Services + module.Service, "ImagePath", module.Program),
                };
                foreach (var (key, name, value) in values)
                {
                    // Each value becomes one `Registry.SetValue` statement in the script. For
                    // example, a module produces seven statements: six under its product key and
                    // one under its service key.
                    script.AppendLine($"Microsoft.Win32.Registry.SetValue(@\"{key}\", \"{name}\", \"{value}\");");
                }
            }

            var file = Path.Combine(QueueEnvironment.Root, Guid.NewGuid().ToString("N") + ".cs");
            File.WriteAllText(file, script.ToString());
            // The child process inherits the `MONO_REGISTRY_PATH` set by `QueueEnvironment`, so
            // its writes land in this run's private registry.
            using (var process = Process.Start(new ProcessStartInfo("csharp", file) { UseShellExecute = false }))
            {
                // Waiting for the script to finish ensures every value is present before the
                // controller reads the registry.
                process.WaitForExit();
            }
        }

        [Fact]
        public void StartsTheNewestVersionOfEachModuleAndSkipsOtherProducts()
        {
            var proxy = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ralnovex.Agent.Modules.Proxy.exe");
            Install(
                ("Ralnovex Agent Proxy Module", "8.1.0.0", "HL.Agent.Proxy-8.1.0.0", proxy),
                ("Ralnovex Agent Proxy Module", "8.2.0.0", "HL.Agent.Proxy-8.2.0.0", proxy),
                ("Ralnovex Agent Extra Tools", "8.2.0.0", "HL.Agent.Extra-8.2.0.0", proxy));

            var factory = MsmqFactory.Default;
            var control = factory.OpenReceiver(MsmqPathBuilderFactory.Agent.GetMessageQueuePathBuilder(false).GetMessageQueuePath(AgentQueue.ModuleController), MessageEnvelopeMsmqSerialiser.Instance);
            // A single default behavior, with a 30-second shutdown timeout.
            var behaviors = new[] { new ModuleBehavior { IsDefaultBehavior = true, ShutdownTimeout = TimeSpan.FromSeconds(30) } };
            using (var cancellation = new CancellationTokenSource())
            using (var controller = new ModuleController(new AgentName("ABC234"), new ServiceInstallationRepository(new ProductInstallationFactory()), behaviors, control, new AgentServiceCommandLine(), cancellation.Token))
            using (var newest = new ServiceController("HL.Agent.Proxy-8.2.0.0"))
            {
                // The controller's task is started here, after every `using` resource exists.
                controller.Task.Start();
                try
                {
                    newest.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                    Assert.Equal(ServiceControllerStatus.Stopped, new ServiceController("HL.Agent.Proxy-8.1.0.0").Status);
                    Assert.Equal(ServiceControllerStatus.Stopped, new ServiceController("HL.Agent.Extra-8.2.0.0").Status);
                    // The service command line carries the agent name passed to the controller.
                    Assert.Equal("/agentName ABC234 /debugger-", new ServiceSettings("Proxy", new Version(8, 2, 0, 0)).CommandLine);
                }
                finally
                {
                    // Cancels the controller and stops the modules even if an assert failed, so
                    // the service does not keep running after the test.
                    cancellation.Cancel();
                    controller.StopModules();
                }

                Assert.Equal(ServiceControllerStatus.Stopped, newest.Status);
            }
        }
    }
}

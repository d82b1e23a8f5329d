/*
 * Drives an UpdateModule for agent ABC234 through its module context and checks the agent
 * information it posts and the packages it removes at start. The context's RecordingRouterManager
 * puts each envelope the module posts into a blocking collection, and NextInformation takes the
 * next one from it. Each test installs its products with Packages before calling Initialize,
 * because the module takes its inventory and removes old packages at start. Each test removes its
 * products again afterwards, and Dispose cancels the shared token and then waits for the module.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.Update.Messages;
using Ralnovex.Tests;
using Xunit;

namespace Ralnovex.Agent.Modules.Update.Tests
{
    /// <summary>
    /// The module as UpdateAgentService builds it, over the products that the Windows Installer
    /// stand-in records, with what it posts collected.
    /// </summary>
    public sealed class UpdateModuleTests : IDisposable
    {
        /// <summary>
        /// Filled by the recording router; NextInformation takes from it in posting order, so each
        /// call gets the next envelope whatever its type.
        /// </summary>
        private readonly BlockingCollection<IMessageEnvelope> posted = new BlockingCollection<IMessageEnvelope>();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly UpdateModule module;

        public UpdateModuleTests()
        {
            Assert.NotNull(Packages.Root);
            module = new UpdateModule(new AgentName("ABC234"));
        }

        private void Initialize()
        {
            // The name and version given here reappear as the module part of the startup
            // response's destination, Update/8.2.0.0.
            module.Initialize(new ModuleContext(new ModuleName("Update", new Version(8, 2, 0, 0)), new RecordingRouterManager(posted), stop.Token));
        }

        private (IMessageEnvelope Envelope, AgentInformationResponse Response) NextInformation()
        {
            // Waits at most ten seconds, then reads the content as an AgentInformationResponse, so
            // the next posted envelope has to be one.
            Assert.True(posted.TryTake(out var envelope, TimeSpan.FromSeconds(10)), "No agent information was posted.");
            return (envelope, MessageEnvelopeFactory.Default.ReadContentAs<AgentInformationResponse>(envelope));
        }

        [Fact]
        public void TheInventoryListsTheInstalledModulesAtStartAndWhenAskedFor()
        {
            // Installed before Initialize so that the inventory posted at start already includes
            // it.
            var code = Packages.Install("Proxy", "8.4.0.0");
            try
            {
                Initialize();
                var (envelope, response) = NextInformation();
                Assert.Equal("gateway://any/Update/8.2.0.0/AgentInformationResponse", envelope.Header.Destination.ToString(), ignoreCase: true);
                Assert.Equal(TimeSpan.FromMinutes(1), envelope.Header.TimeToLive);
                var proxy = response.ServiceInformation.Single(information => information.Installation.Name == "Proxy");
                Assert.Equal(new Version(8, 4, 0, 0), proxy.Installation.Version);
                Assert.Equal("HL.Agent.Proxy-8.4.0.0", proxy.Installation.ServiceName);
                Assert.Equal(ServiceControllerStatus.Stopped, proxy.Status.Status);
                // The module itself is not installed here: it is reported as running.
                var update = response.ServiceInformation.Single(information => information.Installation.Name == "Update");
                Assert.Equal(ServiceControllerStatus.Running, update.Status.Status);

                var request = MessageEnvelopeFactory.Default.CreateMessageEnvelope(new AgentInformationRequest());
                request.Header.Source = AgentUri.Parse("gateway://standin/Portal/8.2.0.0");
                request.Header.Destination = AgentUri.Parse("agent://ABC234/Update/8.2.0.0/AgentInformationRequest");
                module.Handle(request, stop.Token);
                (envelope, response) = NextInformation();
                // A reply is addressed to the module named in the request's source, Portal, rather
                // than to Update as at start.
                Assert.Equal("gateway://any/Portal/8.2.0.0/AgentInformationResponse", envelope.Header.Destination.ToString(), ignoreCase: true);
                Assert.Contains(response.ServiceInformation, information => information.Installation.Name == "Proxy");
            }
            finally
            {
                Packages.Uninstall("Proxy", "8.4.0.0");
            }
        }

        [Fact]
        public void AtStartOlderVersionsAndRetiredModulesAreUninstalledAndTheNewestKept()
        {
            var older = Packages.Install("Proxy", "8.1.0.0");
            var newest = Packages.Install("Proxy", "8.3.0.0");
            var retired = Packages.Install("Relay", "8.0.0.0");

            Initialize();

            // These checks run right after Initialize with no wait, so the uninstalls are expected
            // to be finished by the time it returns.
            Assert.False(Packages.IsInstalled(older));
            Assert.False(File.Exists(Path.Combine(Packages.InstallFolder, "Modules", "Proxy-8.1.0.0", "module.exe")));
            Assert.False(Packages.IsInstalled(retired));
            Assert.True(Packages.IsInstalled(newest));
            Assert.True(File.Exists(Path.Combine(Packages.InstallFolder, "Modules", "Proxy-8.3.0.0", "module.exe")));
            Assert.Null(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\HL.Agent.Proxy-8.1.0.0", "ImagePath", null));
            var (_, response) = NextInformation();
            Assert.Equal(new[] { new Version(8, 3, 0, 0) }, response.ServiceInformation.Where(information => information.Installation.Name == "Proxy").Select(information => information.Installation.Version));
            Packages.Uninstall("Proxy", "8.3.0.0");
        }

        public void Dispose()
        {
            stop.Cancel();
            module.Wait();
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Framework;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.Routers;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.WiFi.Contracts;
using Ralnovex.Agent.Modules.WiFi.Handlers;
using Ralnovex.Common.Adapters.Net.Http;
using Ralnovex.Common.Utils.Adapters.Threading;
using Xunit;

namespace Ralnovex.Agent.Modules.WiFi.Tests
{
    /// <summary>
    /// The Meraki Dashboard stand-in of stubs/MerakiDashboard, on the Meraki driver's tests' data.
    /// </summary>
    public sealed class Dashboard : IDisposable
    {
        private readonly Process server;

        public Dashboard()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/api/v1/";
            probe.Stop();
            var data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "meraki");
            server = Process.Start(new ProcessStartInfo("mono", $"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ralnovex.MerakiDashboard.StandIn.exe")} serve --url {Url} --data {data} --key test:lab-key")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            server.StandardOutput.ReadLine();
        }

        public string Url { get; }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }

    public sealed class WiFiControllerTaskFactoryTests : IClassFixture<Dashboard>
    {
        private readonly Dashboard dashboard;

        public WiFiControllerTaskFactoryTests(Dashboard dashboard)
        {
            this.dashboard = dashboard;
        }

        /// <summary>
        /// A Meraki controller as the module runs it, with the real driver: its access point that
        /// the configuration does not name is posted as discovered; named (with a watch id), it
        /// gets a WAP sample of its clients each poll interval.
        /// </summary>
        [Fact]
        public void AMerakiControllersAccessPointIsDiscoveredAndSampled()
        {
            var controller = new WiFiController
            {
                ControllerId = 1, ControllerName = "Lab Meraki", ControllerType = ControllerType.Meraki, PollInterval = TimeSpan.FromMinutes(1),
                ConnectionDetails = new MerakiConnectionDetails { ApiKey = $"test:lab-key:{dashboard.Url}", OrganizationId = "O1" },
                AccessPoints = new List<WirelessAccessPoint>(),
            };
            var accessPoint = Run<DiscoveredWapsMessage>(controller).WirelessAccessPoints.Single();
            Assert.Equal("00180A000004", accessPoint.MacAddress);
            Assert.Equal("hq-ap", accessPoint.Name);

            controller.AccessPoints.Add(new WirelessAccessPoint { Id = 31, ControllerId = 1, Name = "hq-ap", MacAddress = "00180A000004", PollInterval = TimeSpan.FromMinutes(1) });
            var sample = Run<WapSamplesMessage>(controller).Samples.Single();
            Assert.Equal(31, sample.WatchId);
            Assert.Equal(2, sample.ConnectedClientsCount);
            Assert.True(sample.Exists && sample.SampleFullQuality);
        }

        /// <summary>
        /// The first message of the type that the controller's task posts, within two poll intervals.
        /// </summary>
        private static T Run<T>(WiFiController controller)
        {
            var posted = new BlockingCollection<IMessageEnvelope>();
            using (var stop = new CancellationTokenSource())
            {
                var context = new ModuleContext(new ModuleName(Constants.ModuleName, new Version(8, 2, 0, 0)), new RecordingRouterManager(posted), stop.Token);
                var factory = new WiFiControllerTaskFactory(new WiFiDriverFactory(false, new HttpClientFactory()), new DelayFactory(), new DelayFactory(), new Framework.Modules.SamplePoller(), context);
                var task = factory.Create(controller, stop.Token);
                try
                {
                    var deadline = DateTime.UtcNow.AddMinutes(2);
                    while (posted.TryTake(out var envelope, deadline - DateTime.UtcNow))
                    {
                        if (envelope.Header.Destination.Action == typeof(T).Name)
                        {
                            return MessageEnvelopeFactory.Default.ReadContentAs<T>(envelope);
                        }
                    }

                    throw new TimeoutException("nothing posted");
                }
                finally
                {
                    stop.Cancel();
                    Task.WaitAny(task, Task.Delay(TimeSpan.FromSeconds(10)));
                }
            }
        }

        private sealed class RecordingRouterManager : IRouterManager, IMessageRouter
        {
            private readonly BlockingCollection<IMessageEnvelope> posted;

            public RecordingRouterManager(BlockingCollection<IMessageEnvelope> posted)
            {
                this.posted = posted;
            }

            public IMessageRouter GetRouter(IMessageEnvelope message) => this;

            public void RouteAsync(IMessageEnvelope message) => posted.Add(message);

            public Task<IMessageEnvelope> Route(IMessageEnvelope message, CancellationToken cancellationToken) => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }
    }
}

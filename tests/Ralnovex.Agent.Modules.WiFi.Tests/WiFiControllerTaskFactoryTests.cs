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
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.WiFi.Contracts;
using Ralnovex.Agent.Modules.WiFi.Handlers;
using Ralnovex.Common.Adapters.Net.Http;
using Ralnovex.Common.Utils.Adapters.Threading;
using Ralnovex.Tests;
using Xunit;

namespace Ralnovex.Agent.Modules.WiFi.Tests
{
    /// <summary>
    /// The Meraki Dashboard stand-in of stubs/MerakiDashboard, on the Meraki driver's tests' data.
    /// </summary>
    public sealed class Dashboard : StandInProcess
    {
        public Dashboard()
            : base("Ralnovex.MerakiDashboard.StandIn.exe", port => $"serve --url http://127.0.0.1:{port}/api/v1/ --data {Data("meraki")} --key test:lab-key")
        {
        }

        public string Url => $"http://127.0.0.1:{Port}/api/v1/";
    }

    /// <summary>
    /// The WiFi controllers' stand-in of stubs/WiFiControllers for one kind, on this folder's data
    /// of that kind; https with a certificate of stubs/gateway-tls.sh.
    /// </summary>
    public sealed class ControllerStandIn : StandInProcess
    {
        public ControllerStandIn(string kind, bool https, int port = 0)
            : base("Ralnovex.WiFiControllers.StandIn.exe",
                free => $"serve --kind {kind} --url {(https ? "https" : "http")}://{(port == 0 ? "127.0.0.1" : "localhost")}:{free}/ --data {Data(kind)} --user admin --password {(kind == "aerohive" ? "lab-token" : "secret")}",
                https ? Path.Combine(Path.GetTempPath(), "wifi-tests-config") : null, port)
        {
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
        /// gets a WAP sample of its clients each poll interval; one that the controller does not report
        /// gets an uncontactable sample.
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

            controller.AccessPoints.Add(new WirelessAccessPoint { Id = 32, ControllerId = 1, Name = "gone-ap", MacAddress = "00180A0000FF", PollInterval = TimeSpan.FromMinutes(1) });
            var missing = Run<WapSamplesMessage>(controller).Samples.Single(s => s.WatchId == 32);
            Assert.True(missing.AccessPointUncontactable && !missing.Exists);
        }

        /// <summary>
        /// A UniFi controller over https (its site named by description), an AirWave over https and
        /// an Aerohive account by static token, each with the real driver against the WiFi
        /// controllers' stand-in: their access points are posted as discovered (not a switch or
        /// controller, nor Aerohive's simulated one).
        /// </summary>
        [Fact]
        public void UniFiAirWaveAndAerohiveControllersAccessPointsAreDiscovered()
        {
            using (var unifi = new ControllerStandIn("unifi", https: true))
            {
                var controller = new WiFiController
                {
                    ControllerId = 2, ControllerName = "Lab UniFi", ControllerType = ControllerType.Ubiquiti, PollInterval = TimeSpan.FromMinutes(1), AccessPoints = new List<WirelessAccessPoint>(),
                    ConnectionDetails = new UbiquitiConnectionDetails { Username = "admin", Password = "secret", Address = "127.0.0.1", Port = (ushort)unifi.Port, IgnoreCertificateErrors = true, SiteName = "Lab site" },
                };
                var accessPoint = Run<DiscoveredWapsMessage>(controller).WirelessAccessPoints.Single();
                Assert.Equal(("lobby-uap", "F09FC2000001"), (accessPoint.Name, accessPoint.MacAddress));
            }

            using (var airwave = new ControllerStandIn("airwave", https: true))
            {
                var controller = new WiFiController
                {
                    ControllerId = 4, ControllerName = "Lab AirWave", ControllerType = ControllerType.ArubaAirwave, PollInterval = TimeSpan.FromMinutes(1), AccessPoints = new List<WirelessAccessPoint>(),
                    ConnectionDetails = new ArubaAirwaveConnectionDetails { Username = "admin", Password = "secret", Address = "127.0.0.1", Port = (ushort)airwave.Port, IgnoreCertificateErrors = true },
                };
                var accessPoint = Run<DiscoveredWapsMessage>(controller).WirelessAccessPoints.Single();
                Assert.Equal(("aruba-lobby", "B8D54E722E92"), (accessPoint.Name, accessPoint.MacAddress));
            }

            using (var aerohive = new ControllerStandIn("aerohive", https: false))
            {
                var controller = new WiFiController
                {
                    ControllerId = 3, ControllerName = "Lab HiveManager", ControllerType = ControllerType.Aerohive, PollInterval = TimeSpan.FromMinutes(1), AccessPoints = new List<WirelessAccessPoint>(),
                    ConnectionDetails = new AerohiveConnectionDetails { User = "token", Password = $"lab-token 42 http://127.0.0.1:{aerohive.Port}" },
                };
                var accessPoint = Run<DiscoveredWapsMessage>(controller).WirelessAccessPoints.Single();
                Assert.Equal(("ah-lobby", "885BDD000001"), (accessPoint.Name, accessPoint.MacAddress));
            }
        }

        /// <summary>
        /// A SmartZone controller (at its fixed port 8443, with a certificate this process trusts,
        /// as the driver checks it): its online access point is discovered with its clients' model,
        /// and the one offline too.
        /// </summary>
        [Fact]
        public void ARuckusControllersAccessPointsAreDiscovered()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "wifi-tests-config"));
            using (new ControllerStandIn("ruckus", https: true, port: 8443))
            {
                var controller = new WiFiController
                {
                    ControllerId = 5, ControllerName = "Lab SmartZone", ControllerType = ControllerType.Ruckus, PollInterval = TimeSpan.FromMinutes(1), AccessPoints = new List<WirelessAccessPoint>(),
                    ConnectionDetails = new RuckusConnectionDetails { Username = "admin", Password = "secret", Hostname = "localhost" },
                };
                var accessPoints = Run<DiscoveredWapsMessage>(controller).WirelessAccessPoints.OrderBy(ap => ap.Name).ToList();
                Assert.Equal(new[] { ("ruckus-lobby", "2C5D93000001"), ("ruckus-store", "2C5D93000002") }, accessPoints.Select(ap => (ap.Name, ap.MacAddress)));
            }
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
    }
}

/*
 * Runs the driver's `Controller` against an HTTPS server process that the class fixture starts on
 * a loopback port, answering from the tests' data folder. The single test adds a controller to a
 * `DeviceHost` and waits for the discovered edges. It then adds uplink, tunnel and precision
 * watches to one edge and polls it through the poller that the controller builds. The edge is
 * polled once with the right password and once with a wrong one. `Poll` gets at the non-public
 * `CreatePoller` by reflection and feeds it one due poll item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Ralnovex.Driver.CiscoCatalyst.SdWan;
using Ralnovex.Driver.Samples;
using Ralnovex.Tests;
using Xunit;

namespace Ralnovex.Driver.CiscoCatalyst.Tests
{
    /// <summary>
    /// The vManage stand-in of stubs/vManage over https, answering from tests' vmanage folder.
    /// </summary>
    public sealed class VManage : StandInProcess
    {
        /// <summary>
        /// The base class receives the program name, a function that builds the arguments once the
        /// port is known, and a config folder. The user name and password in these arguments are
        /// the ones the test treats as correct.
        /// </summary>
        public VManage()
            : base("Ralnovex.VManage.StandIn.exe", port => $"serve --url https://127.0.0.1:{port}/ --data {Data("vmanage")} --user admin --password secret",
                Path.Combine(Path.GetTempPath(), "vmanage-tests-config"))
        {
        }
    }

    public sealed class ControllerTests : IClassFixture<VManage>
    {
        /// <summary>
        /// Longer than the policy's 30 s request timeout and its retry delay, so that one request
        /// that stalls on a loaded machine is retried within the wait.
        /// </summary>
        private static readonly TimeSpan FirstAnswer = TimeSpan.FromSeconds(90);

        private readonly VManage vManage;

        public ControllerTests(VManage vManage)
        {
            this.vManage = vManage;
        }

        /// <summary>
        /// Each call builds a fresh controller; only the password differs between calls.
        /// `IgnoreCertificateErrors` lets the client accept the server's certificate on 127.0.0.1.
        /// </summary>
        private Controller Controller(string password) => new Controller("controller-1")
        {
            Name = "Lab vManage", Enabled = true, Hostname = "127.0.0.1:" + vManage.Port, UserName = "admin", Password = password,
            IgnoreCertificateErrors = true, PollInterval = PollingInterval.One,
            AutoDiscoverBearerWatches = PollingMethod.Api, AutoDiscoverTunnelWatches = AutoDiscoverTunnelWatchesOptions.TunnelsAndPerformanceTests,
        };

        /// <summary>
        /// The controller as a device host runs it: the edges discovered with their uplinks,
        /// tunnels and tests; then one poll of an edge through the controller's own poller.
        /// </summary>
        [Fact]
        public void TheControllerDiscoversTheEdgesAndAPollGivesTheirSamples()
        {
            var added = new BlockingCollection<DevicesAddedEventArgs>();
            using (var host = new DeviceHost())
            {
                // The handler pushes each event into a blocking collection, so the test thread can
                // wait for discovery with a timeout.
                host.DevicesAdded += (sender, e) => added.Add(e);
                host.AddOrUpdate(Controller("secret"));
                Assert.True(added.TryTake(out var discovered, FirstAnswer), "nothing discovered");
                // Sorted by name, so `edges[0]` is edge-a.
                var edges = discovered.Devices.OfType<SdWan.Device>().OrderBy(edge => edge.Name).ToList();
                Assert.Equal(new[] { "edge-a", "edge-b" }, edges.Select(edge => edge.Name));
                var edgeA = edges[0];
                Assert.Equal("ge0/0", edgeA.Interfaces.Single().Name);
                Assert.Equal(Network.Speed.FromMbps(100), edgeA.Interfaces.Single().Speed.Up);
                var tunnel = edgeA.Tunnels.Single();
                Assert.Equal("10.0.0.2", tunnel.DestinationId);
                var test = tunnel.PerformanceTests.Single();

                // Each watch's `ApiId` ties it to an interface, tunnel or test found by discovery.
                // Its `Id` is how the samples below are told apart.
                edgeA.Watches.Add(new Watch { Id = 11, Type = WatchType.Uplink, ApiId = edgeA.Interfaces.Single().Id });
                edgeA.Watches.Add(new Watch { Id = 12, Type = WatchType.Tunnel, ApiId = tunnel.Id });
                edgeA.Watches.Add(new Watch { Id = 13, Type = WatchType.PerformancePrecision, ApiId = test.Id });
                var samples = Poll(Controller("secret"), edgeA);
                var uplink = Assert.IsType<LinkHealthSample>(samples.Single(sample => sample.WatchId == 11));
                Assert.Equal(InterfaceState.Up, uplink.SampleStatus.InterfaceState);
                Assert.Contains(samples, sample => sample.WatchId == 12);
                var precision = Assert.IsType<PerformancePrecisionSample>(samples.Single(sample => sample.WatchId == 13));
                Assert.Equal(12, precision.LatencyAvg);

                // With a wrong password the poll still produces a sample for the uplink watch,
                // marked `Partial`; it does not throw.
                var refused = Poll(Controller("wrong"), edgeA);
                Assert.Equal(SampleQuality.Partial, refused.Single(sample => sample.WatchId == 11).SampleStatus.Quality);
            }
        }

        /// <summary>
        /// One poll item, due now, through the poller the controller creates.
        /// </summary>
        private static List<Sample> Poll(Controller controller, SdWan.Device edge)
        {
            var queue = new BlockingCollection<PollItem<SdWan.Device>>();
            // Looked up by name as a non-public instance method taking the queue, so renaming or
            // changing its signature breaks this test at run time.
            var create = typeof(Controller).GetMethod("CreatePoller", BindingFlags.Instance | BindingFlags.NonPublic);
            var collected = new BlockingCollection<Sample>();
            using (var poller = (IPoller)create.Invoke(controller, new object[] { queue }))
            {
                ((ISampleSource)poller).SamplesCollected += (sender, e) => e.Samples.ForEach(collected.Add);
                poller.Start();
                var now = DateTime.UtcNow;
                queue.Add(new PollItem<SdWan.Device>(edge.Id, edge, TimeSpan.FromMinutes(1), () => DateTime.UtcNow, new PollerState(), now.AddMinutes(-1), TimeSpan.Zero, now));
                var samples = new List<Sample>();
                // The first sample may take up to `FirstAnswer` to arrive. After that, collection
                // stops once two seconds pass without a new sample. For example, three quick
                // samples followed by silence end the loop about two seconds after the third.
                while (collected.TryTake(out var sample, samples.Count == 0 ? FirstAnswer : TimeSpan.FromSeconds(2)))
                {
                    samples.Add(sample);
                }

                // The return runs inside the `using`, so the poller is disposed only after its
                // samples have been collected.
                return samples;
            }
        }
    }
}

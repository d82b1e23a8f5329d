/*
 * Runs a FortiManager configuration against a local FortiManager server process over https and
 * checks what it discovers and what its poller reports. xUnit starts the server once through the
 * Manager fixture and hands it to the test class, which points a manager at that server's port.
 * The test adds the manager to a DeviceHost and waits for the first DevicesAdded event. It then
 * inspects the discovered children, puts watches on the hub and on the manager itself, and polls
 * twice: once with the right password and once with a wrong one.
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
using Ralnovex.Driver.Fortinet.SdWan;
using Ralnovex.Driver.Samples;
using Ralnovex.Tests;
using Xunit;

namespace Ralnovex.Driver.Fortinet.Tests
{
    using FortiManager = SdWan.FortiManager;

    /// <summary>
    /// The FortiManager stand-in of stubs/FortiManager over https, answering from tests'
    /// fortimanager folder.
    /// </summary>
    public sealed class Manager : StandInProcess
    {
        /// <summary>
        /// The port is only known once the base class has found a free one, so the arguments come
        /// from a function of that port; the TLS folder is given because the server runs over
        /// https. The credentials admin/secret are what Manager("secret") sends, so any other
        /// password is refused.
        /// </summary>
        public Manager()
            : base("Ralnovex.FortiManager.StandIn.exe", port => $"serve --url https://127.0.0.1:{port}/ --data {Data("fortimanager")} --user admin --password secret",
                Path.Combine(Path.GetTempPath(), "fortimanager-tests-config"))
        {
        }
    }

    /// <summary>
    /// One server process serves every test in this class; xUnit creates the fixture before the
    /// first test and disposes it after the last.
    /// </summary>
    public sealed class FortiManagerTests : IClassFixture<Manager>
    {
        private readonly Manager stand;

        public FortiManagerTests(Manager stand)
        {
            this.stand = stand;
        }

        /// <summary>
        /// Hostname carries the fixture's port. IgnoreCertificateErrors is needed because the
        /// server's certificate is made locally by the TLS script. The password is a parameter so
        /// that the same settings can be built with good or bad credentials.
        /// </summary>
        private FortiManager Manager(string password) => new FortiManager("fmg-1")
        {
            Name = "Lab FortiManager", Enabled = true, Hostname = $"127.0.0.1:{stand.Port}", AdminDomain = "root", Vdom = "root",
            UserName = "admin", Password = password, IgnoreCertificateErrors = true,
            AutoDiscoverUplinks = AutoDiscoverUplinks.Wans, AutoDiscoverTunnelWatches = AutoDiscoverTunnelWatchesOptions.TunnelsAndPerformanceTests,
        };

        /// <summary>
        /// The manager as a device host runs it: its two FortiGates discovered with their WAN
        /// uplink, the tunnel to each other and the tunnel's health-check test; then one poll
        /// through the manager's own poller, with and without the right password.
        /// </summary>
        [Fact]
        public void TheManagersDevicesAreDiscoveredAndAPollGivesTheirSamples()
        {
            var manager = Manager("secret");
            var added = new BlockingCollection<DevicesAddedEventArgs>();
            // The host is disposed before the assertions below, which read only the manager's
            // Children as filled in during discovery.
            using (var host = new DeviceHost())
            {
                // Events are queued so that the test thread can wait for one with a timeout
                // instead of racing the host's own thread.
                host.DevicesAdded += (sender, e) => added.Add(e);
                host.AddOrUpdate(manager);
                // Only the first DevicesAdded event is examined; the test fails if none arrives
                // within 60 seconds.
                Assert.True(added.TryTake(out var discovered, TimeSpan.FromSeconds(60)), "nothing discovered");
                // The ids are sorted so that the check does not depend on the order of discovery.
                Assert.Equal(new[] { "FGVM01A", "FGVM01B" }, discovered.Devices.Select(device => device.Id).OrderBy(id => id));
            }

            var hub = (FortinetEdgeDevice)manager.Children["FGVM01A"];
            Assert.Equal("wan1", hub.Interfaces.Single().Id);
            var tunnel = hub.Tunnels.Single();
            Assert.Equal("FGVM01B", tunnel.DestinationId);
            Assert.Equal("to-B", tunnel.Tag);
            var test = tunnel.PerformanceTests.Single();
            Assert.Equal("FGT-A", hub.Location.Name);

            // Watch ids are chosen by the test, and each ApiId names something found above: the
            // uplink by interface id, the tunnel by its destination device id, the test by its
            // discovered id.
            hub.Watches.Add(new Watch { Id = 1, Type = WatchType.Uplink, ApiId = "wan1" });
            hub.Watches.Add(new Watch { Id = 2, Type = WatchType.Tunnel, ApiId = "FGVM01B" });
            hub.Watches.Add(new Watch { Id = 3, Type = WatchType.TunnelPerformance, ApiId = test.Id });
            // This watch is on the manager itself, keyed by the id given to its constructor.
            manager.Watches.Add(new Watch { Id = 4, Type = WatchType.DeviceStatus, ApiId = "fmg-1" });
            // Four samples are expected, one for each of the four watches.
            var samples = Poll(manager, 4);
            Assert.Equal(InterfaceState.Up, samples.Single(sample => sample.WatchId == 1).SampleStatus.InterfaceState);
            Assert.IsType<LinkHealthSample>(samples.Single(sample => sample.WatchId == 2));
            Assert.Equal(12, Assert.IsType<PerformancePrecisionSample>(samples.Single(sample => sample.WatchId == 3)).LatencyAvg);
            Assert.Equal(InterfaceState.Up, samples.Single(sample => sample.WatchId == 4).SampleStatus.InterfaceState);

            // After the password change three samples are expected: the manager reports
            // OperationallyDown and the uplink's sample is marked Unreachable.
            manager.Password = "wrong";
            samples = Poll(manager, 3);
            Assert.Equal(InterfaceState.OperationallyDown, samples.Single(sample => sample.WatchId == 4).SampleStatus.InterfaceState);
            Assert.Equal(SampleQuality.Unreachable, samples.Single(sample => sample.WatchId == 1).SampleStatus.Quality);
        }

        private static List<Sample> Poll(FortiManager manager, int count) => ControllerPoll.Poll(manager, TimeSpan.FromMinutes(3), count);
    }
}

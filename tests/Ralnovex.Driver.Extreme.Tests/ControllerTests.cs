/*
 * Runs a local HTTP program as a class fixture, answering from the extreme data folder. It builds
 * Controllers pointing at that program and checks, through a DeviceHost, that the account's access
 * points are discovered. It then polls through ControllerPoll with the right password and with a
 * wrong one. Each Controller call builds a fresh controller, because Poll adds watches to the
 * controller it is given.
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
using Ralnovex.Driver.Samples;
using Ralnovex.Tests;
using Xunit;

namespace Ralnovex.Driver.Extreme.Tests
{
    /// <summary>
    /// The ExtremeCloud IQ stand-in of stubs/ExtremeCloud, answering from tests' extreme folder.
    /// </summary>
    public sealed class ExtremeCloud : StandInProcess
    {
        /// <summary>
        /// The argument builder gets the port the base class finds, since the URL is only known
        /// once a free port has been chosen.
        /// </summary>
        public ExtremeCloud()
            : base("Ralnovex.ExtremeCloud.StandIn.exe", port => $"serve --url http://127.0.0.1:{port}/ --data {Data("extreme")} --user ops@example.test --password secret")
        {
        }

        /// <summary>
        /// The same Port is used here and in the program's --url argument, so controllers reach the
        /// process the fixture started.
        /// </summary>
        public string Url => $"http://127.0.0.1:{Port}/";
    }

    /// <summary>
    /// As an IClassFixture, one ExtremeCloud process serves all tests of the class and is disposed
    /// after them.
    /// </summary>
    public sealed class ControllerTests : IClassFixture<ExtremeCloud>
    {
        private readonly ExtremeCloud cloud;

        public ControllerTests(ExtremeCloud cloud)
        {
            this.cloud = cloud;
        }

        /// <summary>
        /// Only the password varies between calls, so the same account can be polled with valid and
        /// invalid credentials.
        /// </summary>
        private Controller Controller(string password) => new Controller
        {
            Name = "Lab account", Enabled = true, UserName = "ops@example.test", Password = password, ApiUrl = cloud.Url,
            IncludeInterfaceStatistics = true, PollInterval = TimeSpan.FromMinutes(5),
        };

        /// <summary>
        /// The account as a device host runs it: its access points discovered (the simulated one
        /// left out); then one poll through the controller's own poller, with and without the
        /// right password.
        /// </summary>
        [Fact]
        public void TheAccountsAccessPointsAreDiscoveredAndAPollGivesTheirSamples()
        {
            // The collection lets the test block for up to 30 seconds for the first DevicesAdded
            // event instead of polling for it.
            var added = new BlockingCollection<DevicesAddedEventArgs>();
            using (var host = new DeviceHost())
            {
                host.DevicesAdded += (sender, e) => added.Add(e);
                host.AddOrUpdate(Controller("secret"));
                Assert.True(added.TryTake(out var discovered, TimeSpan.FromSeconds(30)), "nothing discovered");
                // Only access points are kept, and they are ordered by name, so accessPoints[0] is
                // ap-lobby, whose MAC address is checked next.
                var accessPoints = discovered.Devices.OfType<AccessPoint>().OrderBy(ap => ap.Name).ToList();
                Assert.Equal(new[] { "ap-lobby", "ap-office" }, accessPoints.Select(ap => ap.Name));
                Assert.Equal("AA:BB:CC:00:01:01", accessPoints[0].MacAddress);
            }

            // The host is disposed first; the poll runs on a new controller, so it does not depend
            // on discovery.
            var samples = Poll(Controller("secret"));
            // Watch 21 maps to ApiId 101 in Poll; Single requires exactly one sample for it, and
            // IsType requires that sample to be a WapSample.
            var lobby = Assert.IsType<WapSample>(samples.Single(sample => sample.WatchId == 21));
            Assert.Equal(12, lobby.ClientCount);
            Assert.Equal(35.5, lobby.Utilization24GHz);
            Assert.Equal(2000000UL, lobby.BytesIn);
            Assert.Equal(InterfaceState.Up, lobby.SampleStatus.InterfaceState);

            // With the wrong password every sample, not just some, must be marked Unreachable.
            Assert.All(Poll(Controller("wrong")), sample => Assert.Equal(SampleQuality.Unreachable, sample.SampleStatus.Quality));
        }

        /// <summary>
        /// One poll, through the controller's own poller, for watches on the two access points.
        /// </summary>
        private static List<Sample> Poll(Controller controller)
        {
            controller.Watches.Add(new Watch { Id = 21, Type = WatchType.WirelessAccessPoint, ApiId = "101" });
            controller.Watches.Add(new Watch { Id = 22, Type = WatchType.WirelessAccessPoint, ApiId = "102" });
            // The interval passed is the same five minutes as the controller's PollInterval.
            return ControllerPoll.Poll(controller, TimeSpan.FromMinutes(5), 2);
        }
    }
}

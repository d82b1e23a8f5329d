/*
 * Runs a Meraki organisation against a local Dashboard API server that returns two items per page,
 * so every list read must follow pagination. The first test drives the API client directly,
 * checking paged lists, a paged object's items, and the errors for an unknown organisation and for
 * a wrong key. The second test adds a Controller with every auto-discovery option enabled to a
 * DeviceHost and waits for discovery. It then watches appliances, a switch, an access point, a
 * cellular gateway and the organisation itself, and polls with the right key and then a wrong one.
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
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;
using Ralnovex.Tests;
using Xunit;

namespace Ralnovex.Driver.Meraki.SdWan.Tests
{
    /// <summary>
    /// The Meraki Dashboard stand-in of stubs/MerakiDashboard, answering from tests' meraki folder
    /// two items a page.
    /// </summary>
    public sealed class Dashboard : StandInProcess
    {
        /// <summary>
        /// Setting per-page to 2 spreads the five devices over three pages (2, 2, 1), so any client
        /// that stops after the first page sees only two of them.
        /// </summary>
        public Dashboard()
            : base("Ralnovex.MerakiDashboard.StandIn.exe", port => $"serve --url http://127.0.0.1:{port}/api/v1/ --data {Data("meraki")} --key test:lab-key --per-page 2")
        {
        }

        /// <summary>
        /// The same URL goes both into the controller's ApiKey string and into the client created
        /// directly by the first test.
        /// </summary>
        public string Url => $"http://127.0.0.1:{Port}/api/v1/";
    }

    public sealed class ControllerTests : IClassFixture<Dashboard>
    {
        private readonly Dashboard dashboard;

        public ControllerTests(Dashboard dashboard)
        {
            this.dashboard = dashboard;
        }

        /// <summary>
        /// The ApiKey string joins the key with the server URL, in the same form the first test
        /// passes to ApiFactory.Create. Every auto-discovery option is on, so each device kind and
        /// its details get discovered.
        /// </summary>
        private Controller Controller(string key) => new Controller("org-1")
        {
            Name = "Lab organisation", Enabled = true, ApiKey = $"test:{key}:{dashboard.Url}", OrganizationId = "O1",
            AutoDiscoverBearerWatches = PollingMethod.UplinksAndPerformanceTests,
            AutoDiscoverTunnelWatches = AutoDiscoverTunnelWatchesOptions.TunnelsAndPerformanceTests,
            AutoDiscoverSwitches = AutoDiscoverSwitchesOptions.EnabledWithPortDetail,
            AutoDiscoverWiFi = AutoDiscoverWiFiOptions.Enabled,
            AutoDiscoverCellular = AutoDiscoverCellularOptions.Enabled,
        };

        /// <summary>
        /// Lists of several pages are read to their end, the items of a paged object too; a wrong
        /// key is refused and an organisation that does not exist is not found.
        /// </summary>
        [Fact]
        public void TheClientReadsEveryPageAndReportsRefusals()
        {
            // The client is built on its own, without a controller, so that paging and errors are
            // tested apart from discovery.
            var api = new Meraki.Api.v1.ApiFactory(new Common.Adapters.Net.Http.HttpClientFactory()).Create($"test:lab-key:{dashboard.Url}", "O1");
            var none = System.Threading.CancellationToken.None;
            var log = new Meraki.Api.v1.LogContext();
            // Five serials in this order can only come back if all three pages were read and
            // joined in sequence.
            Assert.Equal(new[] { "Q2MX-0001", "Q2MX-0002", "Q2MS-0001", "Q2MR-0001", "Q2MG-0001" },
                api.GetOrganizationDevicesAsync("O1", log, none).Result.Select(device => device.Serial));
            // The switch's three ports must arrive in full even though the page size is 2, which
            // shows that the items inside a paged object are read to their end as well.
            Assert.Equal(3, api.GetOrganizationSwitchPortsStatusesBySwitchAsync("O1", TimeSpan.FromMinutes(5), log, none).Result.Single().PortList.Count);

            // Reading .Result wraps the failure in an AggregateException; its inner
            // HttpContentException carries the HTTP status, here 404 for the unknown organisation
            // O9.
            var missing = Assert.IsType<HttpContentException>(Assert.Throws<AggregateException>(() => api.GetOrganizationAsync("O9", log, none).Result).InnerException);
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            // A second client with a different key is refused with 401 on the plain organisations
            // list.
            var wrongKey = new Meraki.Api.v1.ApiFactory(new Common.Adapters.Net.Http.HttpClientFactory()).Create($"test:wrong:{dashboard.Url}", "O1");
            var refused = Assert.IsType<HttpContentException>(Assert.Throws<AggregateException>(() => wrongKey.GetOrganizationsAsync(log, none).Result).InnerException);
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        }

        /// <summary>
        /// The organisation as a device host runs it: its appliances (uplinks, a tunnel and their
        /// tests), switch, access point and cellular gateway discovered; then one poll through
        /// the controller's own poller gives a sample of each kind, and one with a wrong key the
        /// controller down.
        /// </summary>
        [Fact]
        public void TheOrganisationsDevicesAreDiscoveredAndAPollGivesTheirSamples()
        {
            var controller = Controller("lab-key");
            var added = new BlockingCollection<DevicesAddedEventArgs>();
            using (var host = new DeviceHost())
            {
                host.DevicesAdded += (sender, e) => added.Add(e);
                host.AddOrUpdate(controller);
                Assert.True(added.TryTake(out var discovered, TimeSpan.FromSeconds(60)), "nothing discovered");
                // Sorted, so the expected order does not depend on the order of discovery.
                Assert.Equal(new[] { "Q2MG-0001", "Q2MR-0001", "Q2MS-0001", "Q2MX-0001", "Q2MX-0002" }, discovered.Devices.Select(device => device.Id).OrderBy(id => id));
            }

            var hq = (Device)controller.Children["Q2MX-0001"];
            Assert.Equal(new[] { "wan1", "wan2" }, hq.Interfaces.Select(uplink => uplink.Id));
            // The performance test's id joins the uplink with its target, and that same id is used
            // as ApiId for watch 2.
            Assert.Equal("wan1-8.8.8.8", hq.Interfaces["wan1"].PerformanceTests.Single().Id);
            Assert.Equal("N2-N1", ((Device)controller.Children["Q2MX-0002"]).Tunnels.Single().Id);
            Assert.Equal(3, ((Switch)controller.Children["Q2MS-0001"]).Ports.Count);
            Assert.Equal("8944000000000000001", ((CellularGateway)controller.Children["Q2MG-0001"]).CellularDetails.Sims.Single().Iccid);

            // Each watch goes on the device child that owns the item; the ApiId is an uplink, test
            // or tunnel id, or the device's own serial for switch and access-point watches.
            Watch(controller, "Q2MX-0001", 1, WatchType.UPLINK, "wan1");
            Watch(controller, "Q2MX-0001", 2, WatchType.UPLINKPERFORMANCE, "wan1-8.8.8.8");
            Watch(controller, "Q2MX-0002", 3, WatchType.TunnelWatch, "N2-N1");
            Watch(controller, "Q2MX-0002", 4, WatchType.TunnelMos, "N2-wan1-N1-wan1");
            Watch(controller, "Q2MS-0001", 5, WatchType.METRIC_TYPE_ETHERNET_PORT, "Q2MS-0001");
            Watch(controller, "Q2MS-0001", 6, WatchType.METRIC_TYPE_UPLINK, "Q2MS-0001");
            Watch(controller, "Q2MR-0001", 7, WatchType.Wap, "Q2MR-0001");
            Watch(controller, "Q2MG-0001", 8, WatchType.Cellular, "cellular");
            // The controller-level watch is keyed by the organisation id rather than by a device.
            controller.Watches.Add(new Watch { Id = 10, Type = WatchType.ControllerIsUp, ApiId = "O1" });
            // Ten samples are expected from nine watches, because watch 2 produces two
            // PerformancePrecisionSamples.
            var samples = Poll(controller, 10);
            var uplink = Assert.IsType<LinkHealthSample>(samples.Single(sample => sample.WatchId == 1));
            Assert.Equal(60000000UL, uplink.BytesIn);
            Assert.Equal(2, samples.Count(sample => sample.WatchId == 2 && sample is PerformancePrecisionSample));
            Assert.Equal(3000000UL, Assert.IsType<LinkHealthSample>(samples.Single(sample => sample.WatchId == 3)).BytesIn);
            Assert.Equal(4.3m, Assert.IsType<PerformanceMosSample>(samples.Single(sample => sample.WatchId == 4)).Mos);
            // Entry 3 of the port details is checked, and it must read Down.
            Assert.Equal(PortState.Down, Assert.IsType<SwitchSample>(samples.Single(sample => sample.WatchId == 5)).SwitchPortSampleDetails[3].State);
            Assert.Equal(7, Assert.IsType<WapSample>(samples.Single(sample => sample.WatchId == 7)).ClientCount);
            Assert.Equal(-94, Assert.IsType<CellularSample>(samples.Single(sample => sample.WatchId == 8)).Rsrp);
            Assert.Equal(InterfaceState.Up, samples.Single(sample => sample.WatchId == 10).SampleStatus.InterfaceState);

            // With the wrong key eight samples are expected: the controller reports
            // OperationallyDown and the uplink's sample is marked Partial.
            controller.ApiKey = $"test:wrong:{dashboard.Url}";
            samples = Poll(controller, 8);
            Assert.Equal(InterfaceState.OperationallyDown, samples.Single(sample => sample.WatchId == 10).SampleStatus.InterfaceState);
            Assert.Equal(SampleQuality.Partial, samples.Single(sample => sample.WatchId == 1).SampleStatus.Quality);
        }

        /// <summary>
        /// Children holds devices of different types, so each is cast to IPollable to reach its
        /// Watches.
        /// </summary>
        private static void Watch(Controller controller, string device, int id, WatchType type, string apiId) =>
            ((IPollable)controller.Children[device]).Watches.Add(new Watch { Id = id, Type = type, ApiId = apiId });

        /// <summary>
        /// The poll is given five minutes to complete, compared with three in the FortiManager
        /// test.
        /// </summary>
        private static List<Sample> Poll(Controller controller, int count) => ControllerPoll.Poll(controller, TimeSpan.FromMinutes(5), count);
    }
}

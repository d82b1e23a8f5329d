/*
 * Runs a local copy of the ThousandEyes API as a class fixture, answering from the thousandeyes
 * data folder two items per page. Through a DeviceHost it checks that agents 11 and 12 are
 * discovered with their ping and HTTP server tests. It then adds watches to the discovered devices
 * and polls them with the right token and with a wrong one. A second test starts its own https
 * copy with a certificate the client does not trust and expects discovery to succeed when
 * certificate errors are ignored.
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

namespace Ralnovex.Driver.ThousandEyes.Tests
{
    /// <summary>
    /// The ThousandEyes API stand-in of stubs/ThousandEyes, answering from tests' thousandeyes
    /// folder two items a page.
    /// </summary>
    public sealed class ThousandEyesApi : StandInProcess
    {
        /// <summary>
        /// --per-page 2 splits any listing of more than two items over several pages.
        /// </summary>
        public ThousandEyesApi()
            : base("Ralnovex.ThousandEyes.StandIn.exe", port => $"serve --url http://127.0.0.1:{port}/v6/ --data {Data("thousandeyes")} --token lab-token --per-page 2")
        {
        }

        public string Url => $"http://127.0.0.1:{Port}/v6/";
    }

    /// <summary>
    /// The same stand-in over https, with a certificate of stubs/gateway-tls.sh that only the
    /// stand-in's configuration trusts.
    /// </summary>
    public sealed class UntrustedThousandEyesApi : StandInProcess
    {
        /// <summary>
        /// Passing a configuration folder as tlsConfig makes the base class run the certificate
        /// script for the chosen port before starting the program; this copy is not paged.
        /// </summary>
        public UntrustedThousandEyesApi()
            : base("Ralnovex.ThousandEyes.StandIn.exe", port => $"serve --url https://127.0.0.1:{port}/v6/ --data {Data("thousandeyes")} --token lab-token", Path.Combine(Path.GetTempPath(), "thousandeyes-tests-config"))
        {
        }

        public string Url => $"https://127.0.0.1:{Port}/v6/";
    }

    /// <summary>
    /// Only ThousandEyesApi is a class fixture; the https copy is created and disposed inside its
    /// own test.
    /// </summary>
    public sealed class ControllerTests : IClassFixture<ThousandEyesApi>
    {
        private readonly ThousandEyesApi api;

        public ControllerTests(ThousandEyesApi api)
        {
            this.api = api;
        }

        /// <summary>
        /// The controller id te-1 and account group 1001 are fixed; ping and HTTP server
        /// auto-discovery are both on, so tests of those kinds come with the discovered agents.
        /// </summary>
        private Controller Controller(string token) => new Controller("te-1")
        {
            Name = "Lab account", Enabled = true, BaseUri = api.Url, BearerToken = token, AccountGroupId = 1001,
            AutoDiscoverICMPPing = AutoDiscoverICMPPingOptions.Enabled, AutoDiscoverHttpServer = AutoDiscoverHttpServerOptions.Enabled,
        };

        /// <summary>
        /// The account as a device host runs it: the agents that run its ping and HTTP server
        /// tests discovered with those tests (not the BGP test nor the agent without tests); then
        /// one poll through the controller's own poller gives link health, precision and HTTP
        /// server samples, and with a wrong token error samples.
        /// </summary>
        [Fact]
        public void TheAccountsAgentsAreDiscoveredAndAPollGivesTheirSamples()
        {
            // Unlike the Extreme tests, one controller is kept after the host is disposed, because
            // its discovered Children are where the watches are added.
            var controller = Controller("lab-token");
            var added = new BlockingCollection<DevicesAddedEventArgs>();
            using (var host = new DeviceHost())
            {
                host.DevicesAdded += (sender, e) => added.Add(e);
                host.AddOrUpdate(controller);
                Assert.True(added.TryTake(out var discovered, TimeSpan.FromSeconds(60)), "nothing discovered");
                // The devices are ordered by id, so the check does not depend on the order in
                // which the pages arrive.
                Assert.Equal(new[] { "11", "12" }, discovered.Devices.Select(device => device.Id).OrderBy(id => id));
            }

            var first = (Device)controller.Children["11"];
            // Agent 11 runs tests 501 and 502, and agent 12 runs only 501, each on its single
            // interface.
            Assert.Equal(new[] { "501", "502" }, first.Interfaces.Single().PerformanceTests.Select(test => test.Id).OrderBy(id => id));
            Assert.Equal("501", ((Device)controller.Children["12"]).Interfaces.Single().PerformanceTests.Single().Id);

            // Link health watches use the agent id as ApiId, while ping and HTTP server watches
            // use the test id.
            first.Watches.Add(new Watch { Id = 1, Type = WatchType.LinkHealth, ApiId = "11" });
            first.Watches.Add(new Watch { Id = 2, Type = WatchType.Ping, ApiId = "501" });
            first.Watches.Add(new Watch { Id = 3, Type = WatchType.HttpServer, ApiId = "502" });
            ((Device)controller.Children["12"]).Watches.Add(new Watch { Id = 4, Type = WatchType.LinkHealth, ApiId = "12" });
            // Poll here adds no watches of its own, so the four watches above are the ones
            // sampled.
            var samples = Poll(controller, 6);
            Assert.Equal(InterfaceState.Up, samples.Single(sample => sample.WatchId == 1).SampleStatus.InterfaceState);
            Assert.Equal(InterfaceState.OperationallyDown, samples.Single(sample => sample.WatchId == 4).SampleStatus.InterfaceState);
            // Watch 2 gives two precision samples, with average latencies 12 and 14.
            Assert.Equal(new[] { 12, 14 }, samples.Where(sample => sample.WatchId == 2).Cast<PerformancePrecisionSample>().Select(sample => sample.LatencyAvg).OrderBy(latency => latency));
            var http = samples.Where(sample => sample.WatchId == 3).Cast<HttpServerSample>().OrderBy(sample => sample.TimestampUtc).ToList();
            // Ordered by time, the HTTP server samples show first no error, then a TLS error.
            Assert.Equal(new[] { "None", "Tls" }, http.Select(sample => sample.ErrorCode.ToString()));

            // The same controller, with the same watches, is polled again with only the token
            // changed.
            controller.BearerToken = "wrong";
            samples = Poll(controller, 2);
            // With a wrong token every sample must be Partial.
            Assert.All(samples, sample => Assert.Equal(SampleQuality.Partial, sample.SampleStatus.Quality));
        }

        [Fact]
        public void AnUntrustedCertificateIsAcceptedWhenItsErrorsAreIgnored()
        {
            // The using blocks dispose the host before the https process, so discovery stops
            // before its server goes away.
            using (var untrusted = new UntrustedThousandEyesApi())
            using (var host = new DeviceHost())
            {
                var controller = Controller("lab-token");
                controller.BaseUri = untrusted.Url;
                // Without IgnoreCertificateErrors the untrusted certificate would be rejected;
                // this flag is the only setting changed besides BaseUri.
                controller.IgnoreCertificateErrors = true;
                var added = new BlockingCollection<DevicesAddedEventArgs>();
                host.DevicesAdded += (sender, e) => added.Add(e);
                host.AddOrUpdate(controller);
                Assert.True(added.TryTake(out var discovered, TimeSpan.FromSeconds(60)), "nothing discovered");
                Assert.Equal(new[] { "11", "12" }, discovered.Devices.Select(device => device.Id).OrderBy(id => id));
            }
        }

        /// <summary>
        /// The interval passed is five minutes; count is passed through to ControllerPoll.Poll.
        /// </summary>
        private static List<Sample> Poll(Controller controller, int count) => ControllerPoll.Poll(controller, TimeSpan.FromMinutes(5), count);
    }
}

/*
 * Tests the driver framework around a minimal device, Edge. A Scheduler fills a queue each
 * interval and a Poller drains it within its task limit, recording missed and timed-out items.
 * Further tests check Speed conversions, that a device survives both the serializer and Clone,
 * that the HTTP retry policy retries until a 200 answer, and that the shared thumbprint set
 * matches regardless of case.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;
using Xunit;

namespace Ralnovex.Driver.Tests
{
    /// <summary>
    /// The collections are created in the constructor, so serialisation and cloning always find
    /// them non-null.
    /// </summary>
    public sealed class Edge : Device, INetworkDevice, IPollable
    {
        public Edge(string id) : base(id)
        {
            Interfaces = new NetworkInterfaceCollection();
            Tunnels = new TunnelCollection();
            Watches = new WatchCollection();
        }

        public NetworkInterfaceCollection Interfaces { get; }

        public TunnelCollection Tunnels { get; }

        public WatchCollection Watches { get; }
    }

    public class DriverFrameworkTests
    {
        /// <summary>
        /// Polls each edge in 150 ms, except "slow", which never finishes; each poll gives a
        /// device status sample.
        /// </summary>
        private sealed class EdgePoller : Poller<Edge>
        {
            /// <summary>
            /// running counts OnPollAsync calls in progress; it is changed only through
            /// Interlocked, because polls run concurrently.
            /// </summary>
            private int running;

            public EdgePoller(int maxTasks, BlockingCollection<PollItem<Edge>> queue) : base("edges", maxTasks, queue)
            {
            }

            /// <summary>
            /// MostAtOnce is the peak of running, updated under a lock because Math.Max followed by
            /// a store is not atomic; TimedOut only serves as the lock object there.
            /// </summary>
            public int MostAtOnce;
            public readonly ConcurrentQueue<PollItem<Edge>> TimedOut = new ConcurrentQueue<PollItem<Edge>>();
            public readonly ConcurrentQueue<PollItem<Edge>> Missed = new ConcurrentQueue<PollItem<Edge>>();

            protected override async Task OnPollAsync(PollItem<Edge> item, CancellationToken cancellationToken)
            {
                var now = Interlocked.Increment(ref running);
                lock (TimedOut)
                {
                    MostAtOnce = Math.Max(MostAtOnce, now);
                }

                try
                {
                    // "slow" waits until its token is cancelled, so it can only end through the
                    // poller's timeout. The others finish in 150 ms, well inside the one second
                    // interval.
                    await Task.Delay(item.Target.Id == "slow" ? Timeout.Infinite : 150, cancellationToken);
                    // WatchId comes from the edge id; "slow" never gets here, because a cancelled
                    // Delay throws. The timestamp is the item's SampleDate, which lets the test
                    // check alignment to the interval.
                    OnSamplesCollected(new Sample[] { new DeviceStatusSample { WatchId = int.Parse(item.Target.Id), TimestampUtc = item.SampleDate } });
                }
                finally
                {
                    // The decrement is in finally, so a cancelled poll still leaves the running
                    // count correct.
                    Interlocked.Decrement(ref running);
                }
            }

            protected override Task OnPollMissedAsync(PollItem<Edge> item, CancellationToken cancellationToken)
            {
                Missed.Enqueue(item);
                return Task.CompletedTask;
            }

            protected override Task OnPollTimeoutAsync(PollItem<Edge> item, CancellationToken cancellationToken)
            {
                TimedOut.Enqueue(item);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public void TheSchedulerQueuesEachIntervalAndThePollerPollsThemWithinItsLimits()
        {
            var interval = TimeSpan.FromSeconds(1);
            // The scheduler writes poll items into this queue and the poller takes them from it.
            var queue = new BlockingCollection<PollItem<Edge>>();
            var samples = new ConcurrentQueue<Sample>();
            var edges = new[] { new Edge("1"), new Edge("2"), new Edge("3"), new Edge("slow") };
            using (var scheduler = new Scheduler<Edge>("edges", interval, queue, () => DateTime.UtcNow, spreadPollingEnabled: false))
            using (var poller = new EdgePoller(2, queue))
            {
                poller.SamplesCollected += (sender, e) => e.Samples.ForEach(samples.Enqueue);
                scheduler.Items.AddRange(edges);
                // A hand-made item for edge 1, dated 10 and 9 seconds in the past, is queued
                // before anything starts; it is the one item the test expects in Missed.
                queue.Add(new PollItem<Edge>(edges[0], edges[0], interval, () => DateTime.UtcNow, null, DateTime.UtcNow.AddSeconds(-10), TimeSpan.Zero, DateTime.UtcNow.AddSeconds(-9)));
                // The poller starts first, so it is already reading when the scheduler queues its
                // first interval.
                poller.Start();
                ((IScheduler<Edge>)scheduler).Start();
                // 3.6 seconds lets about three one-second intervals pass, which is why 2 to 4
                // samples per edge are accepted below.
                Thread.Sleep(TimeSpan.FromSeconds(3.6));
                ((IScheduler<Edge>)scheduler).Stop();
                // The scheduler is stopped before the poller, so no item is queued after the
                // poller stops reading.
                poller.Stop();

                // With maxTasks 2, the peak must reach 2 and never exceed it: four edges per
                // interval must wait for free slots.
                Assert.Equal(2, poller.MostAtOnce);
                Assert.Single(poller.Missed);
                Assert.NotEmpty(poller.TimedOut);
                Assert.All(poller.TimedOut, item => Assert.True(item.IsTimedOut && item.Target.Id == "slow"));
                foreach (var id in new[] { 1, 2, 3 })
                {
                    var dates = samples.Where(sample => sample.WatchId == id).Select(sample => sample.TimestampUtc).OrderBy(date => date).ToList();
                    Assert.InRange(dates.Count, 2, 4);
                    // Each timestamp must fall on an interval boundary: for one second, a tick
                    // count divisible by 10,000,000.
                    Assert.All(dates, date => Assert.Equal(0, date.Ticks % interval.Ticks));
                    // Consecutive samples of one edge must be exactly one interval apart, so no
                    // interval is skipped or sampled twice.
                    Assert.All(dates.Zip(dates.Skip(1), (first, second) => second - first), step => Assert.Equal(interval, step));
                }
            }
        }

        [Fact]
        public void SpeedsConvertToBitsPerSecondAndUnknownSpeedsClampToZero()
        {
            // The FromX helpers give bits per second: 20 Mbps is 20,000,000, which UpKbps shows as
            // 20,000; 512 kbps is 512,000 in Down.
            var speed = new Speed { Up = Speed.FromMbps(20), Down = Speed.FromKbps(512) };
            Assert.Equal(20000, speed.UpKbps);
            Assert.Equal(512000, speed.Down);
            Assert.Equal(1000000000, Speed.FromGbps(1));
            // An unknown (null) speed and a negative speed both clamp to 0.
            Assert.Equal(0, Speed.Clamp(null));
            Assert.Equal(0, Speed.Clamp(-5));
            // With Down never set, DownKbps stays null instead of 0.
            Assert.Null(new Speed().DownKbps);
        }

        [Fact]
        public void ADeviceComesBackWholeFromTheSerializerAndClone()
        {
            var edge = new Edge("edge-1") { Name = "Branch edge", Enabled = true };
            var uplink = new NetworkInterface("wan1") { Name = "WAN 1", Index = 1, Status = NetworkInterfaceStatus.Up, PollInterval = TimeSpan.FromMinutes(1) };
            uplink.Speed.Up = Speed.FromMbps(100);
            uplink.PerformanceTests.Add(new PerformanceTest(new { Profile = "voice", Tunnel = "t1" }) { Name = "Voice" });
            edge.Interfaces.Add(uplink);
            edge.Tunnels.Add(new Tunnel("t1") { DestinationId = "edge-2", Tag = "blue" });
            // ApiId holds the quoted text "\"wan1\""; ToApiId<string> below is expected to give
            // wan1 without the quotes.
            edge.Watches.Add(new Watch { Id = 7, ApiId = "\"wan1\"", Type = WatchType.LinkHealthAdsl, Speed = uplink.Speed });

            // The serializer's Clone and Clone.Device go through the same checks, so both copy
            // paths must keep the whole device graph.
            foreach (var copy in new[] { (Edge)DeviceSerializer.Default.Clone(edge), Clone.Device(edge) })
            {
                Assert.Equal(edge, copy);
                Assert.True(copy.Interfaces.TryGetValue("wan1", out var copied));
                Assert.Equal(Speed.FromMbps(100), copied.Speed.Up);
                Assert.Equal(uplink.PerformanceTests.Single().Id, copied.PerformanceTests.Single().Id);
                Assert.Equal("blue", copy.Tunnels["t1"].Tag);
                Assert.Equal(edge.Watches, copy.Watches);
                Assert.Equal("wan1", copy.Watches[0].ToApiId<string>());
            }

            // Cloning the interfaces with includePerformanceTests false drops their tests and
            // keeps the interface itself.
            Assert.Empty(edge.Interfaces.Clone(includePerformanceTests: false)["wan1"].PerformanceTests);

            // A type name that is neither the drivers' own, a collection nor plain data is refused.
            var refused = Assert.Throws<JsonSerializationException>(() => DeviceSerializer.Default.Deserialize("{\"$type\":\"System.Text.StringBuilder, mscorlib\"}"));
            // The reason is read from the inner exception; with no inner exception ?. gives null
            // and Contains fails.
            Assert.Contains("may not be read", refused.InnerException?.Message);
        }

        [Fact]
        public async Task TheRetryPolicyTriesAgainUntilTheServerAnswers()
        {
            // Binding port 0 lets the system choose a free port; the probe is then stopped so
            // HttpListener can take the same port.
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            var url = $"http://127.0.0.1:{((System.Net.IPEndPoint)port.LocalEndpoint).Port}/api/";
            port.Stop();
            var calls = 0;
            using (var listener = new System.Net.HttpListener())
            using (var client = new System.Net.Http.HttpClient())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var serve = Task.Run(() =>
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        // The first two requests get 503 and the third gets 200, so the policy
                        // must retry twice.
                        context.Response.StatusCode = ++calls < 3 ? 503 : 200;
                        context.Response.Close();
                        // The server loop ends after the third request; awaiting serve at the end
                        // surfaces any exception it threw.
                        if (calls == 3) return;
                    }
                });

                // RetryCount 3 allows one retry more than the two that are needed, with a median
                // first delay of 20 ms to keep the test short.
                var retry = Policies.HttpPolicyFactory.CreateRetry(new Policies.RetryPolicySettings { RetryCount = 3, MedianFirstRetryDelay = TimeSpan.FromMilliseconds(20) }, null);
                var response = await Policies.HttpClientExtensions.GetAsync(client, new Uri(url + "devices"), retry, CancellationToken.None);
                Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
                // Exactly 3 calls: the 200 answer stops any further retry.
                Assert.Equal(3, calls);

                await serve;
            }
        }

        [Fact]
        public void AThumbprintWithSpacesIsFoundAndRemoved()
        {
            // CertificateThumbprints is shared static state, so the test removes what it adds.
            Security.CertificateThumbprints.Add("AB CD EF 01");
            // The entry was added in upper case and is looked up in lower case, so matching must
            // ignore case.
            Assert.True(Security.CertificateThumbprints.Contains("ab cd ef 01"));
            Assert.True(Security.CertificateThumbprints.Remove("AB CD EF 01"));
            Assert.False(Security.CertificateThumbprints.Contains("ABCDEF01"));
        }
    }
}

/*
 * Runs the library's manager, context factory and table queries against the class's shared snmpd
 * fixture, and in some tests against a silent UDP socket or a relay. Most tests get a
 * `RequestContext` from the factory for a single read-only loopback binding, with one retry and a
 * two-second wait. They then issue gets, getnexts or table queries through one `Manager`. The row
 * classes at the top map standard interface columns onto properties, which `TableQuery<T>` fills
 * in. The version 3 tests go through `ReadNameAsync`, which can add proxy redirect details to the
 * binding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.mgmt.mib2.ip;
using Xunit;

namespace Ralnovex.Agent.Snmp.Tests
{
    /// <summary>
    /// ifTable and ifXTable rows, as a MIB class maps them.
    /// </summary>
    [Table("1.3.6.1.2.1.2.2")]
    public sealed class InterfaceRow
    {
        /// <summary>
        /// Receives the row's index taken from the instance OID, so one row is built per interface
        /// index.
        /// </summary>
        [TableIndex]
        public int Index { get; set; }

        [Oid("1.3.6.1.2.1.2.2.1.2")]
        public string Description { get; set; }

        /// <summary>
        /// The speed column is a 32-bit gauge, so it fits a `uint`.
        /// </summary>
        [Oid("1.3.6.1.2.1.2.2.1.5")]
        public uint Speed { get; set; }
    }

    [Table("1.3.6.1.2.1.31.1.1")]
    public sealed class InterfaceExtensionRow
    {
        [TableIndex]
        public int Index { get; set; }

        [Oid("1.3.6.1.2.1.31.1.1.1.1")]
        public string Name { get; set; }

        /// <summary>
        /// The octet counter in this table is 64-bit, so it needs a `ulong`.
        /// </summary>
        [Oid("1.3.6.1.2.1.31.1.1.1.6")]
        public ulong InOctets { get; set; }
    }

    /// <summary>
    /// Queries through 002's own Manager, RequestContextFactory and table queries against Debian's
    /// snmpd, started on a free loopback port with tests' snmpd.conf.
    /// </summary>
    public sealed class SnmpTests : IClassFixture<SnmpDevice>
    {
        /// <summary>
        /// One retry with a two-second wait means two sends in all. The timeout test relies on
        /// this: it expects two datagrams and about four seconds of waiting.
        /// </summary>
        private static readonly RetryPolicy retryPolicy = new RetryPolicy(1, TimeSpan.FromSeconds(2));
        private readonly SnmpDevice device;
        private readonly IManager manager = new Manager();
        private readonly IRequestContextFactory contextFactory = new RequestContextFactory();

        public SnmpTests(SnmpDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// The `port` override lets a test aim the same kind of context at a socket that never
        /// answers, instead of the fixture. `community` lets a test send a community the agent does
        /// not accept.
        /// </summary>
        private Task<RequestContext> ContextAsync(int version, string community = "public", int? port = null) =>
            contextFactory.CreateAsync(
                new[] { new Binding(version, new IPEndPoint(IPAddress.Loopback, port ?? device.Port), new Security(new NetworkCredential(community, string.Empty)), AccessMode.ReadOnly) },
                version, AccessMode.ReadOnly, retryPolicy, CancellationToken.None);

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public async Task TheSystemGroupIsRead(int version)
        {
            var system = new ObjectIdentifier("1.3.6.1.2.1.1");
            // Builds the instances system.N.0 for N = 1 to 6; for example, N = 5 gives
            // 1.3.6.1.2.1.1.5.0. These are the standard system group scalars.
            var ids = new uint[] { 1, 2, 3, 4, 5, 6 }.Select(id => new Variable(system.Append(id, 0))).ToList();
            // The asserts below index the answer by position, so they rely on the variables coming
            // back in request order.
            var variables = (await manager.GetAsync(ids, await ContextAsync(version), CancellationToken.None)).Variables();

            Assert.Equal("Lab SNMP device", variables[0].Data.ToString());
            Assert.Equal(new ObjectIdentifier("1.3.6.1.4.1.8072.3.2.10"), variables[1].Data);
            // Uptime must lie within an hour, because the agent was started for this test run.
            Assert.InRange(((TimeTicks)variables[2].Data).ToTimeSpan(), TimeSpan.Zero, TimeSpan.FromHours(1));
            // Skipping three entries leaves the last three requested scalars, N = 4 to 6.
            Assert.Equal(new[] { "ops@example.test", "lab-device", "Lab rack 1" }, variables.Skip(3).Select(v => v.Data.ToString()));
        }

        [Fact]
        public async Task TheInterfaceTablesAreReadAlikeByEachTableQueryMethod()
        {
            var context = await ContextAsync(2);
            // The first two lines of /proc/net/dev are headers. Each later line looks like "
            // eth0: …", and the split and trim reduce it to "eth0". Both lists are sorted, so row
            // order does not matter.
            var expected = File.ReadAllLines("/proc/net/dev").Skip(2).Select(line => line.Split(':')[0].Trim()).OrderBy(name => name).ToList();
            foreach (var method in new[] { TableQueryMethod.GetNext, TableQueryMethod.GetBulkColumns, TableQueryMethod.GetBulkWalk })
            {
                var interfaces = await TableQuery<InterfaceRow>.Create(manager, context, method, 2).GetTableAsync(CancellationToken.None);
                // Each of the three query methods must return the same set of interface
                // descriptions, and these equal the system's interface names.
                Assert.Equal(expected, interfaces.Select(row => row.Description).OrderBy(name => name));
                Assert.Contains(interfaces, row => row.Description == "lo" && row.Index > 0);

                var extensions = await TableQuery<InterfaceExtensionRow>.Create(manager, context, method, 3).GetTableAsync(CancellationToken.None);
                // Pairs each index with its description in one table and its name in the other.
                // The two tables must agree row for row.
                Assert.Equal(interfaces.Select(row => (row.Index, row.Description)).OrderBy(row => row.Index), extensions.Select(row => (row.Index, row.Name)).OrderBy(row => row.Index));
            }
        }

        [Fact]
        public async Task AddressRowsAreIndexedByTheirAddress()
        {
            // `IPAddrEntry` is indexed by an IP address rather than an integer, so `Index` is
            // compared with `IPAddress.Loopback`.
            var rows = await TableQuery<IPAddrEntry>.Create(manager, await ContextAsync(2), TableQueryMethod.GetBulkColumns).GetTableAsync(CancellationToken.None);
            // `Single` also fails if the loopback address appears in more than one row.
            var loopback = rows.Single(row => row.Index.Equals(IPAddress.Loopback));
            Assert.Equal("127.0.0.1", loopback.Address);
            Assert.Equal("255.0.0.0", loopback.SubnetMask);
        }

        [Fact]
        public async Task AVersion1WalkPastTheEndIsAnErrorAndVersion1TablesAreReadRowByRow()
        {
            var context = await ContextAsync(1);
            // Version 1 has no end-of-view marker, so a getnext beyond the agent's last object
            // must surface as an `ErrorException`.
            await Assert.ThrowsAsync<ErrorException>(() => manager.GetNextAsync(new[] { new Variable(new ObjectIdentifier("1.3.6.1.6.3.99")) }, context, CancellationToken.None));
            // Version 1 has no GetBulk, yet the test expects a `GetBulkColumns` query on a version
            // 1 context to succeed and to return the loopback row.
            Assert.True(await TableQuery<InterfaceRow>.Create(manager, context, TableQueryMethod.GetBulkColumns).ExistsAsync(CancellationToken.None));
            Assert.Contains(await TableQuery<InterfaceRow>.Create(manager, context, TableQueryMethod.GetBulkColumns).GetTableAsync(CancellationToken.None), row => row.Description == "lo");
        }

        [Fact]
        public async Task NoAnswerEndsInATimeoutAfterTheRetriesAndAWrongCommunityGetsNone()
        {
            // A bound socket that never replies, so each request sent to it stays in its receive
            // buffer and can be counted afterwards.
            var quiet = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var port = ((IPEndPoint)quiet.Client.LocalEndPoint).Port;
            var watch = Stopwatch.StartNew();
            await Assert.ThrowsAsync<TimeoutException>(async () => await manager.GetAsync(new[] { new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.5.0")) }, await ContextAsync(2, port: port), CancellationToken.None));
            // Two sends that each wait two seconds come to about four seconds. The range allows
            // some slack below that and a lot above it for a loaded machine.
            Assert.InRange(watch.Elapsed, TimeSpan.FromSeconds(3.5), TimeSpan.FromSeconds(8));
            var sent = 0;
            // `Available` is checked before each `Receive`, so the loop drains only the queued
            // datagrams and never blocks.
            for (var from = new IPEndPoint(IPAddress.Any, 0); quiet.Available > 0; sent++)
            {
                quiet.Receive(ref from);
            }

            // Two datagrams: the first send plus the single retry from `retryPolicy`.
            Assert.Equal(2, sent);
            quiet.Close();

            // The agent drops requests with an unknown community without replying, so a wrong
            // community also ends in a timeout, not an error.
            await Assert.ThrowsAsync<TimeoutException>(async () => await manager.GetAsync(new[] { new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.5.0")) }, await ContextAsync(2, "wrong"), CancellationToken.None));
        }

        /// <summary>
        /// A null `key` leaves the user without a privacy password. `SecurityOptions` pairs the
        /// authentication protocol with the privacy protocol.
        /// </summary>
        private static Security User(string name, AuthenticationProtocol authentication, string password, PrivacyProtocol privacy = PrivacyProtocol.None, string key = null) =>
            new Security(new NetworkCredential(name, password), key, new SecurityOptions(authentication, privacy));

        /// <summary>
        /// Builds a version 3 context for one binding and reads the system name scalar. The context
        /// factory is handed the binding before the get, which covers discovery. A non-null
        /// `redirect` adds proxy details to the requests.
        /// </summary>
        private async Task<string> ReadNameAsync(Security user, IPEndPoint endPoint, SnmpProxyRedirect redirect = null)
        {
            var binding = new Binding(3, endPoint, user, AccessMode.ReadOnly, redirect);
            var context = await contextFactory.CreateAsync(new[] { binding }, 3, AccessMode.ReadOnly, retryPolicy, CancellationToken.None);
            var response = await manager.GetAsync(new[] { new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.5.0")) }, context, CancellationToken.None);
            return response.Variables()[0].Data.ToString();
        }

        /// <summary>
        /// Covers authentication only, SHA with AES, and MD5 with DES. Each name and password pair
        /// must be accepted by the fixture's agent.
        /// </summary>
        public static IEnumerable<object[]> Users => new[]
        {
            new object[] { User("authmd5", AuthenticationProtocol.MD5, "md5-password") },
            new object[] { User("privshaaes", AuthenticationProtocol.SHA, "sha-password", PrivacyProtocol.AES, "aes-password") },
            new object[] { User("privmd5des", AuthenticationProtocol.MD5, "md5-password", PrivacyProtocol.DES, "des-password") },
        };

        [Theory]
        [MemberData(nameof(Users))]
        public async Task AVersion3UserReadsTheDeviceAfterDiscovery(Security user)
        {
            Assert.Equal("lab-device", await ReadNameAsync(user, new IPEndPoint(IPAddress.Loopback, device.Port)));
        }

        [Fact]
        public async Task AWrongAuthenticationPasswordIsReported()
        {
            // A wrong authentication password comes back as an `ErrorException`. Its message names
            // the OID of the agent's report.
            var error = await Assert.ThrowsAsync<ErrorException>(() => ReadNameAsync(User("authmd5", AuthenticationProtocol.MD5, "not-the-password"), new IPEndPoint(IPAddress.Loopback, device.Port)));
            Assert.Contains("1.3.6.1.6.3.15.1.1.5.0", error.Message);
        }

        /// <summary>
        /// A proxy that takes the redirect details off each request, forwards it to the device they
        /// name and hands the answer back.
        /// </summary>
        [Fact]
        public async Task AVersion3RequestCarriesTheRedirectDetailsThroughAProxy()
        {
            var support = new SnmpProxySupport();
            var redirects = new List<SnmpProxyRedirect>();
            using (var proxy = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var forward = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Relays each datagram until the sockets are disposed. It decodes the message,
                // takes the proxy details, strips them from the packet, sends the packet to the
                // device they name, and returns the answer to the original sender.
                var relay = Task.Run(async () =>
                {
                    while (true)
                    {
                        var request = await proxy.ReceiveAsync();
                        var sequence = (Sequence)DataFactory.CreateSnmpData(request.Buffer);
                        // The proxy details are the last element of the top-level sequence. The
                        // decoded length tells `RemoveSnmpProxyDetailsFromNetworkPacket` how much
                        // to cut.
                        var (redirect, length) = support.DecodeProxyDetails((OctetString)sequence[sequence.Length - 1]);
                        redirects.Add(redirect);
                        var stripped = support.RemoveSnmpProxyDetailsFromNetworkPacket(request.Buffer, length);
                        // Forwarding from a second socket makes the device's answer arrive on
                        // `forward`, where the next line waits for it, and not on the proxy
                        // socket.
                        await forward.SendAsync(stripped, stripped.Length, new IPEndPoint(IPAddress.Parse(redirect.TargetDevice), redirect.TargetDevicePort));
                        var answer = await forward.ReceiveAsync();
                        await proxy.SendAsync(answer.Buffer, answer.Buffer.Length, request.RemoteEndPoint);
                    }
                });

                var user = User("privshaaes", AuthenticationProtocol.SHA, "sha-password", PrivacyProtocol.AES, "aes-password");
                Assert.Equal("lab-device", await ReadNameAsync(user, (IPEndPoint)proxy.Client.LocalEndPoint, new SnmpProxyRedirect("ABC234", "127.0.0.1", device.Port)));
                // Two requests pass through the relay for one read, and the next line checks that
                // each carried the same agent name, target address and port.
                Assert.Equal(2, redirects.Count);
                Assert.All(redirects, redirect => Assert.Equal(("ABC234", "127.0.0.1", device.Port), (redirect.AgentName, redirect.TargetDevice, redirect.TargetDevicePort)));
            }
        }

        [Fact]
        public async Task ARequestIsCancelledAndABindingMustMatch()
        {
            var quiet = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // Cancels after 300 ms, while the request is still waiting on a socket that never
            // answers.
            using (var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(300)))
            {
                var context = await ContextAsync(2, port: ((IPEndPoint)quiet.Client.LocalEndPoint).Port);
                // `ThrowsAnyAsync` also accepts subclasses of `OperationCanceledException`, such
                // as `TaskCanceledException`.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => manager.GetAsync(new[] { new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.5.0")) }, context, cancel.Token));
            }

            quiet.Close();
            // With no bindings at all, the factory has no credential to choose and throws
            // `CredentialNotFoundException`.
            await Assert.ThrowsAsync<CredentialNotFoundException>(() => contextFactory.CreateAsync(new List<Binding>(), 2, AccessMode.ReadOnly, retryPolicy, CancellationToken.None));
        }
    }
}

/*
 * Exercises the NetFlow collector end to end. Export writes a small pcap capture and has softflowd
 * replay it as NetFlow or IPFIX datagrams to a port picked by FreePort, while a Collector built on
 * a NetFlowClient for that port passes each parsed Packet to its handlers. The first test checks
 * parsed records directly through RecordingHandler. The others drive the seen-flows, aggregation
 * and application-discovery handlers through Collect, calling OnSchedule once before and once
 * after the traffic so that the second call lands on a reporting boundary and a report reaches
 * RecordingGateway. A hand-built IPFIX message covers fields softflowd does not send, and a reader
 * test checks options template sets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ralnovex.Agent.Modules.NetFlow.NetFlow;
using TorteTro;
using Xunit;

namespace Ralnovex.Agent.Modules.NetFlow.Tests
{
    public class CollectorTests
    {
        /// <summary>
        /// Queues every packet the collector hands it so the test thread can wait for them with a
        /// timeout; schedule and template callbacks are ignored.
        /// </summary>
        private sealed class RecordingHandler : IPacketHandler
        {
            public readonly BlockingCollection<Packet> Packets = new BlockingCollection<Packet>();

            public void Handle(Packet packet) => Packets.Add(packet);

            public void OnSchedule(Interval interval)
            {
            }

            public void OnTemplate(Template template)
            {
            }
        }

        private sealed class RecordingGateway : IGateway
        {
            /// <summary>
            /// Holds structured messages and bare action strings together in arrival order, so
            /// tests can take them one by one or scan for the first message of a given type.
            /// </summary>
            public readonly BlockingCollection<object> Sent = new BlockingCollection<object>();

            public void Send(object message) => Sent.Add(message);

            public void Send(string action, TimeSpan? timeToLive = null) => Sent.Add(action);
        }

        [Theory]
        [InlineData(5)]
        [InlineData(9)]
        [InlineData(10)]
        public void ExportedFlowsArriveParsedAtTheHandlers(int version)
        {
            var port = FreePort();
            var handler = new RecordingHandler();
            // The collector is opened before softflowd runs and closed in finally, so the port is
            // listened on for the whole export and released even when an assertion fails.
            var collector = new Collector(new NetFlowClient((ushort)port, AddressFamily.InterNetwork), new Statistics(), new IPacketHandler[] { handler }, new RecordingGateway());
            collector.Open();
            try
            {
                Export(version, port);

                var records = new List<DataRecord>();
                // Records are gathered across packets until both directions of the conversation
                // are in or a 20-second wait for the next packet comes back empty.
                while (records.Count < 2 && handler.Packets.TryTake(out var packet, TimeSpan.FromSeconds(20)))
                {
                    Assert.Equal(version, packet.Header.Version.Major);
                    // Only data flow sets hold records; the template sets that version 9 and 10
                    // exports carry are dropped by OfType.
                    records.AddRange(packet.FlowSets.OfType<DataFlowSet>().SelectMany(set => set));
                }

                // Single also asserts that exactly one record goes to port 443, the
                // client-to-server direction; the reply flow has 443 as its source port.
                var toServer = records.Single(record => (ushort)record[FieldType.DestinationPort] == 443);
                Assert.Equal(IPAddress.Parse("10.0.0.1"), (IPAddress)toServer[FieldType.SourceAddressIPv4]);
                Assert.Equal(IPAddress.Parse("10.0.0.2"), (IPAddress)toServer[FieldType.DestinationAddressIPv4]);
                Assert.Equal(6, (byte)toServer[FieldType.Protocol]);
                // Octets count IP packets without the Ethernet header: three segments of 20 bytes
                // IP, 20 bytes TCP and 500 bytes payload, plus the 40-byte FIN, give 3 × 540 + 40
                // = 1660.
                Assert.Equal(3UL * (20 + 20 + 500) + 40, (ulong)toServer[FieldType.OctetDeltaCount]);
            }
            finally
            {
                collector.Close();
            }
        }

        [Fact]
        public void SeenInterfacesAreReportedAtTheQuarterHour()
        {
            var gateway = new RecordingGateway();
            var seenFlows = new PacketHandlerFactory().CreateSeenFlowsHandler(gateway, new Ralnovex.Common.Utils.Adapters.DateTimeFactory());
            seenFlows.Configure(new Ralnovex.NetFlow.Contracts.Information.SeenFlowConfiguration { Enabled = true });
            // Once enabled, the first schedule sends the configuration request as a bare action
            // string; it is taken here so later reads see only what follows.
            seenFlows.OnSchedule(new Interval(new DateTime(2026, 12, 13, 10, 0, 0), new DateTime(2026, 12, 13, 10, 1, 0)));
            Assert.Equal("SeenFlowConfigurationRequest", gateway.Sent.Take());

            // The datagrams come from the loopback address, which is the address the report is
            // expected to list.
            Collect(seenFlows, new Statistics(), gateway, port => Export(5, port));

            // An interval ending at 10:15 crosses the quarter hour and should bring out the
            // SeenFlows report; the enumeration blocks until one is queued.
            seenFlows.OnSchedule(new Interval(new DateTime(2026, 12, 13, 10, 14, 0), new DateTime(2026, 12, 13, 10, 15, 0)));
            var report = gateway.Sent.GetConsumingEnumerable().OfType<Ralnovex.NetFlow.Contracts.Data.SeenFlows>().First();
            Assert.Contains(report.Flows, flow => IPAddress.Loopback.Equals(flow.Address));
        }

        [Fact]
        public void TopTalkersOfAWatchedInterfaceAreReportedAtTheHour()
        {
            var gateway = new RecordingGateway();
            var statistics = new Statistics();
            var aggregation = new PacketHandlerFactory().CreateAggregationHandler(statistics, gateway);
            aggregation.Configure(new Ralnovex.NetFlow.Contracts.Data.NetFlowWatchConfiguration
            {
                NetFlowWatches = new List<Ralnovex.NetFlow.Contracts.Data.NetFlowWatch>
                {
                    new Ralnovex.NetFlow.Contracts.Data.NetFlowWatch { ExporterAddress = IPAddress.Loopback, WatchId = 7, ExporterInterfaceIndex = 0 },
                },
            });
            // The opening schedule falls inside the hour; the later interval ending at 11:00
            // closes it and should make the handler send its top talkers.
            aggregation.OnSchedule(new Interval(new DateTime(2026, 12, 13, 10, 0, 0), new DateTime(2026, 12, 13, 10, 1, 0)));

            Collect(aggregation, statistics, gateway, port => Export(5, port));

            aggregation.OnSchedule(new Interval(new DateTime(2026, 12, 13, 10, 59, 0), new DateTime(2026, 12, 13, 11, 0, 0)));
            // The 10-second token bounds the wait: if no TopTalkersCollection is queued, the
            // enumeration throws instead of blocking the test.
            var report = gateway.Sent.GetConsumingEnumerable(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token)
                .OfType<Ralnovex.NetFlow.Contracts.Data.TopTalkersCollection>().First();
            var talkers = Assert.Single(report.TopTalkers);
            Assert.Contains(talkers.TopAddressTalkersIn.Concat(talkers.TopAddressTalkersOut), talker => IPAddress.Parse("10.0.0.1").Equals(talker.IPAddress));
        }

        [Fact]
        public void ApplicationsSeenOnAWatchedInterfaceAreReported()
        {
            var gateway = new RecordingGateway();
            var appVis = new PacketHandlerFactory().CreateApplicationDiscoveryHandler(gateway, new Ralnovex.Common.Utils.Adapters.DateTimeFactory());
            appVis.Configure(new Ralnovex.NetFlow.Contracts.AppVis.AppVisConfiguration
            {
                Interval = TimeSpan.FromMinutes(30),
                Watches = new List<Ralnovex.NetFlow.Contracts.AppVis.AppVisWatch>
                {
                    new Ralnovex.NetFlow.Contracts.AppVis.AppVisWatch { WatchId = 3, Address = "127.0.0.1", InterfaceIndex = 1 },
                },
            });
            // UtcNow is read once so the two schedules are exactly 30 minutes apart, matching the
            // configured Interval.
            var now = DateTime.UtcNow;
            appVis.OnSchedule(new Interval(now, now.AddSeconds(1)));

            Collect(appVis, new Statistics(), gateway, port =>
            {
                // softflowd is not used here: the hand-built IPFIX message goes out as one
                // datagram from a plain UdpClient on loopback.
                using (var exporter = new UdpClient())
                {
                    var packet = ApplicationFlowPacket();
                    exporter.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
                }
            });

            appVis.OnSchedule(new Interval(now.AddMinutes(30), now.AddMinutes(31)));
            var report = gateway.Sent.GetConsumingEnumerable(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token)
                .OfType<Ralnovex.NetFlow.Contracts.AppVis.DiscoveredApplications>().First();
            var application = Assert.Single(report.Applications);
            Assert.Equal(3, application.WatchId);
            // Volume is the 5000 octets of the one record, and DSCP is the upper six bits of the
            // type-of-service byte: 0x28 >> 2 = 10.
            Assert.Equal(5000, application.Volume);
            Assert.Equal(0x28 >> 2, application.Dscp);
        }

        /// <summary>
        /// An IPFIX message with a template and one record carrying what application discovery
        /// reads (interfaces, octets, application id, type of service), which softflowd does not
        /// export.
        /// </summary>
        private static byte[] ApplicationFlowPacket()
        {
            // The body holds the sets after the 16-byte message header, which is built last
            // because its length field needs the body size; the local helpers write big-endian.
            var body = new List<byte>();
            void Add(params int[] values) { foreach (var v in values) body.Add((byte)v); }
            void Short(int v) => Add(v >> 8, v);
            void Int(long v) => Add((int)(v >> 24), (int)(v >> 16), (int)(v >> 8), (int)v);

            // Template set with set id 2 and length 4 (set header) + 4 (template id 256 and field
            // count 5) + 5 fields × 4 bytes = 28.
            Short(2); Short(4 + 4 + 5 * 4);
            Short(256); Short(5);
            // Information element ids with their byte lengths: ingress and egress interface, octet
            // count, application id and type of service, in the order the data record follows.
            foreach (var (id, length) in new[] { (10, 4), (14, 4), (1, 8), (95, 4), (5, 1) })
            {
                Short(id); Short(length);
            }

            // Data set for template 256 with length 4 + 21, where 21 = 4 + 4 + 8 + 4 + 1. The
            // record holds ingress 1, egress 2, an eight-byte octet count of 5000 with a zero high
            // word, the application id and type of service 0x28.
            Short(256); Short(4 + 21);
            Int(1); Int(2); Int(0); Int(5000); Int(0x0D000050); Add(0x28);

            var header = new List<byte>();
            void HeaderShort(int v) { header.Add((byte)(v >> 8)); header.Add((byte)v); }
            void HeaderInt(long v) { HeaderShort((int)(v >> 16)); HeaderShort((int)v); }
            // IPFIX header: version 10, total length 16 + body, export time now, sequence number
            // 1, observation domain 0; HeaderInt splits a value into two big-endian shorts.
            HeaderShort(10); HeaderShort(16 + body.Count);
            HeaderInt(DateTimeOffset.UtcNow.ToUnixTimeSeconds()); HeaderInt(1); HeaderInt(0);
            return header.Concat(body).ToArray();
        }

        [Fact]
        public void AnIpfixOptionsTemplateSetKeepsEveryTemplateItCarries()
        {
            var body = new List<byte>();
            void Short(int v) { body.Add((byte)(v >> 8)); body.Add((byte)v); }

            // Options template set id 3; each of the two records takes 14 bytes: template id,
            // field count 2, scope field count 1, then two 4-byte field specifiers, the first
            // being the scope field.
            Short(3); Short(4 + 2 * 14);
            foreach (var id in new[] { 257, 258 })
            {
                Short(id); Short(2); Short(1);
                Short(10); Short(4);
                Short(1); Short(8);
            }

            var header = new List<byte>();
            void HeaderShort(int v) { header.Add((byte)(v >> 8)); header.Add((byte)v); }
            HeaderShort(10); HeaderShort(16 + body.Count);
            // Export time, sequence number and observation domain are left zero, since this test
            // only reads the set.
            header.AddRange(new byte[12]);

            var reader = new PacketReaderFactory().Create(new RawPacket(header.Concat(body).ToArray(), new IPEndPoint(IPAddress.Loopback, 2055)));
            // ReadHeader runs first, as the argument, to move past the 16-byte header before
            // ReadFlowSet parses the set.
            var set = (OptionsTemplateFlowSet)reader.ReadFlowSet(reader.ReadHeader(), new TemplateDictionary());

            // Both templates in the one set must come back, in the order written.
            Assert.Equal(new[] { 257, 258 }, set.Select(template => (int)template.Id));
        }

        /// <summary>
        /// Runs a collector for the handler on a free port while send exports to that port, and
        /// gives it a second to take the datagrams in.
        /// </summary>
        private static void Collect(IPacketHandler handler, Statistics statistics, IGateway gateway, Action<int> send)
        {
            // Each call gets its own port and collector, closed in finally so a failing send still
            // releases the socket.
            var port = FreePort();
            var collector = new Collector(new NetFlowClient((ushort)port, AddressFamily.InterNetwork), statistics, new IPacketHandler[] { handler }, gateway);
            collector.Open();
            try
            {
                send(port);
                // The one-second pause lets the received datagrams reach the handler before Close
                // stops the collector.
                Thread.Sleep(1000);
            }
            finally
            {
                collector.Close();
            }
        }

        /// <summary>
        /// Debian's softflowd reads a small capture (one TCP conversation, three segments each way
        /// and a FIN) and exports its flows in the given NetFlow version.
        /// </summary>
        private static void Export(int version, int port)
        {
            // A unique name in the temp folder keeps theory cases from sharing a capture; the file
            // is deleted once softflowd has finished.
            var capture = Path.Combine(Path.GetTempPath(), "flows-" + Guid.NewGuid().ToString("N") + ".pcap");
            using (var writer = new BinaryWriter(File.Create(capture)))
            {
                // pcap global header, little-endian as BinaryWriter writes it: magic number,
                // format version 2.4, time zone offset 0, timestamp accuracy 0, snapshot length
                // 65535 and link type 1 for the Ethernet frames Segment builds.
                writer.Write(0xa1b2c3d4u);
                writer.Write((ushort)2);
                writer.Write((ushort)4);
                writer.Write(0);
                writer.Write(0u);
                writer.Write(65535u);
                writer.Write(1u);
                // Packets are timestamped from a minute ago, one second apart per exchange, with
                // the FIN in the fourth second.
                var time = (uint)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60);
                for (var i = 0; i < 3; i++)
                {
                    // Flags 0x18 (PSH and ACK): 500 bytes from client to server, answered by 1200
                    // bytes back.
                    WritePacket(writer, time + (uint)i, Segment("10.0.0.1", "10.0.0.2", 40000, 443, 0x18, 500));
                    WritePacket(writer, time + (uint)i, Segment("10.0.0.2", "10.0.0.1", 443, 40000, 0x18, 1200));
                }

                // Flags 0x11 (FIN and ACK) with no payload: a 40-byte packet that ends the
                // conversation.
                WritePacket(writer, time + 3, Segment("10.0.0.1", "10.0.0.2", 40000, 443, 0x11, 0));
            }

            // -r reads the capture file, -n sets the collector address and port, and -v sets the
            // export version.
            using (var softflowd = Process.Start(new ProcessStartInfo("softflowd", $"-r {capture} -n 127.0.0.1:{port} -v {version} -d") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Output is read to the end before WaitForExit so a full pipe cannot stall
                // softflowd while the test waits on it.
                softflowd.StandardOutput.ReadToEnd();
                softflowd.WaitForExit();
            }

            File.Delete(capture);
        }

        private static void WritePacket(BinaryWriter writer, uint seconds, byte[] frame)
        {
            // pcap record header: seconds, microseconds 0, then captured and original length, both
            // the full frame since nothing is cut.
            writer.Write(seconds);
            writer.Write(0u);
            writer.Write((uint)frame.Length);
            writer.Write((uint)frame.Length);
            writer.Write(frame);
        }

        private static byte[] Segment(string source, string destination, ushort sourcePort, ushort destinationPort, byte flags, int payload)
        {
            // TCP header of 20 bytes followed by a zero-filled payload; the data offset of 5 words
            // goes in the high nibble of byte 12, the flags in byte 13 and window 8192 at byte 14.
            var tcp = new byte[20 + payload];
            Put(tcp, 0, sourcePort);
            Put(tcp, 2, destinationPort);
            tcp[12] = 5 << 4;
            tcp[13] = flags;
            Put(tcp, 14, 8192);
            var ip = new byte[20];
            // IPv4 header: 0x45 is version 4 with a five-word header, followed by total length 20
            // + TCP length, TTL 64, protocol 6 for TCP, and then source and destination addresses.
            ip[0] = 0x45;
            Put(ip, 2, (ushort)(20 + tcp.Length));
            ip[8] = 64;
            ip[9] = 6;
            IPAddress.Parse(source).GetAddressBytes().CopyTo(ip, 12);
            IPAddress.Parse(destination).GetAddressBytes().CopyTo(ip, 16);
            // Header checksum: the ten 16-bit words are summed while the checksum field is still
            // zero, carries are folded back into the low 16 bits, and the ones' complement is
            // stored at offset 10.
            var sum = 0;
            for (var i = 0; i < 20; i += 2)
            {
                sum += (ip[i] << 8) | ip[i + 1];
            }

            sum = (sum >> 16) + (sum & 0xffff);
            Put(ip, 10, (ushort)~(sum + (sum >> 16)));
            // A 14-byte Ethernet header is put in front so the frames match the link type in the
            // file header.
            var ethernet = new byte[] { 0, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99, 0xaa, 0xbb, 0x08, 0x00 };
            return ethernet.Concat(ip).Concat(tcp).ToArray();
        }

        private static void Put(byte[] buffer, int offset, ushort value)
        {
            // Writes the value in network order, high byte first.
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }

        private static int FreePort()
        {
            // Binding to port 0 makes the system pick a free UDP port, which is read back and then
            // released for the collector to bind.
            var socket = new UdpClient(0);
            var port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
            socket.Close();
            return port;
        }
    }
}

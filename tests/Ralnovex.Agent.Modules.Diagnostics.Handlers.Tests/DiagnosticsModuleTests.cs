using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.Routers;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.Diagnostics.Contracts;
using Ralnovex.Agent.Modules.Diagnostics.Contracts.Commands;
using Ralnovex.Agent.Modules.Diagnostics.Handlers.Host;
using Ralnovex.Agent.Modules.Diagnostics.Messages;
using Xunit;

namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Tests
{
    /// <summary>
    /// The module as DiagnosticsAgentService builds it, fed envelopes as the agent hands them on,
    /// with what it routes collected.
    /// </summary>
    public sealed class DiagnosticsModuleTests : IDisposable
    {
        private static readonly AgentUri Gateway = AgentUri.Parse("gateway://standin/Gateway/8.2.0.0");
        private readonly BlockingCollection<IMessageEnvelope> routed = new BlockingCollection<IMessageEnvelope>();
        private readonly BlockingCollection<IMessageEnvelope> reports = new BlockingCollection<IMessageEnvelope>();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly IAgentModule module;

        public DiagnosticsModuleTests()
        {
            // ping.exe and tracert.exe are found on the PATH, as the start commands set it.
            var windows = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/windows"));
            // The stubs folder is prepended with the Unix separator, so its commands come before
            // any others of the same name; the change holds for the whole test process.
            Environment.SetEnvironmentVariable("PATH", windows + ":" + Environment.GetEnvironmentVariable("PATH"));
            // GetMethod returns null if CreateModule is renamed or made public, and Invoke then
            // fails; its single parameter is the cancellation token.
            var create = typeof(DiagnosticsAgentService).GetMethod("CreateModule", BindingFlags.Instance | BindingFlags.NonPublic);
            module = (IAgentModule)create.Invoke(new DiagnosticsAgentService(), new object[] { stop.Token });
            module.Initialize(new ModuleContext(new ModuleName("Diagnostics", new Version(8, 2, 0, 0)), new RecordingRouterManager(routed, reports), stop.Token));
        }

        [Fact]
        public void EchoSendsTheEnvelopeBackToItsSource()
        {
            var request = Envelope(new CounterRequest { Id = 7 }, "Echo");
            var identifier = request.Header.Identifier;
            module.Handle(request, stop.Token);
            Assert.True(routed.TryTake(out var reply, TimeSpan.FromSeconds(60)), "no reply routed");
            // Echo answers with the very envelope it received, readdressed to its source and
            // correlated with its own identifier.
            Assert.Same(request, reply);
            Assert.Equal(Gateway, reply.Header.Destination);
            Assert.Equal(identifier, reply.Header.CorrelationIdentifier);
        }

        [Fact]
        public void ClockDriftIsStampedAndAnswered()
        {
            var before = DateTime.UtcNow;
            var reply = MessageEnvelopeFactory.Default.ReadContentAs<ClockDriftMessage>(Send(new ClockDriftMessage(), "ClockDrift"));
            // The receive stamp must fall between the moment before sending and the moment after
            // the reply, and the transmit stamp must not be earlier than it.
            Assert.InRange(reply.RequestPacketReceiveTime, before, DateTime.UtcNow);
            Assert.True(reply.ResponsePacketTransmissionTime >= reply.RequestPacketReceiveTime);
        }

        [Fact]
        public void PingAndTraceRouteRunAndReportTheirOutput()
        {
            var ping = MessageEnvelopeFactory.Default.ReadContentAs<CommandResponse>(Send(new PingRequest { Target = "127.0.0.1", Timeout = TimeSpan.FromSeconds(30) }, "Ping"));
            Assert.Equal(0, ping.ExitCode);
            // The ping and tracert commands found first on the PATH produce the text checked here.
            Assert.Contains("4 received", ping.StandardOutput);

            var trace = MessageEnvelopeFactory.Default.ReadContentAs<CommandResponse>(Send(new TraceRouteRequest { Target = "127.0.0.1", Timeout = TimeSpan.FromSeconds(30) }, "Trace"));
            Assert.Contains(" 1  127.0.0.1", trace.StandardOutput);

            // A name that cannot resolve still yields a CommandResponse, with a nonzero exit code
            // rather than an exception.
            var unknown = MessageEnvelopeFactory.Default.ReadContentAs<CommandResponse>(Send(new PingRequest { Target = "no-such-host.invalid", Timeout = TimeSpan.FromSeconds(30) }, "Ping"));
            Assert.NotEqual(0, unknown.ExitCode);
        }

        [Fact]
        public void HostInformationIsReportedAtStart()
        {
            var report = NextReport<HostInformationMessage>();
            // This report is sent without any request, at initialization, to any gateway, so it
            // arrives in reports.
            Assert.Equal("gateway://any/Diagnostics/8.2.0.0/HostMetrics", report.Header.Destination.ToString(), ignoreCase: true);
            var metrics = MessageEnvelopeFactory.Default.ReadContentAs<HostInformationMessage>(report).Metrics;
            Assert.Contains(metrics, metric => metric.Name == "Cpu.NumberCores" && metric.Value == Environment.ProcessorCount.ToString());
            Assert.Contains(metrics, metric => metric.Name == "Memory.Total.GB" && double.Parse(metric.Value) > 0);
        }

        [Fact]
        public void AgentLogsAreListedAndReadButNothingOutsideTheLogFolders()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "belvoLio\\Ralnovex\\Agent\\Log");
            // A GUID in N form keeps the name unique, and the same name serves as the filter, so
            // exactly one file is expected.
            var name = "test-" + Guid.NewGuid().ToString("N") + ".log";
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), "agent started");
            try
            {
                var list = MessageEnvelopeFactory.Default.ReadContentAs<LogListResponse>(Send(new LogListRequest { Filter = name }, "Logs"));
                Assert.Equal(new[] { name }, list.LogList);

                var content = MessageEnvelopeFactory.Default.ReadContentAs<LogContentResponse>(Send(new LogContentRequest { FileName = name }, "Logs"));
                Assert.Equal("agent started", content.Content);

                // A name that climbs out of the log folder gets empty content and an error
                // message, not an exception.
                var outside = MessageEnvelopeFactory.Default.ReadContentAs<LogContentResponse>(Send(new LogContentRequest { FileName = "../../../../../../etc/passwd" }, "Logs"));
                Assert.Equal(string.Empty, outside.Content);
                Assert.NotNull(outside.ErrorMessage);
            }
            finally
            {
                // Deleted in finally, so a failed assertion leaves no file behind.
                File.Delete(Path.Combine(folder, name));
            }
        }

        [Fact]
        public void ACounterRequestIsAnsweredWithItsValue()
        {
            module.Handle(Envelope(new CounterRequest { Id = 3, Path = new CounterPath { Category = "Processor", Name = "% Processor Time", Instance = "_Total" } }, "Counter"), stop.Token);
            var result = MessageEnvelopeFactory.Default.ReadContentAs<CounterResult>(NextReport<CounterResult>());
            Assert.Equal(3, result.Id);
            Assert.Null(result.Exception);
            Assert.True(result.Value >= 0);
        }

        [Fact]
        public void FiveMinutesOfCpuSamplesAreReportedWithMemoryAndVolumes()
        {
            // The handler as the program creates it; its report is due after 300 one-second samples,
            // the last of which is taken here.
            var handler = new HostMetricsHandler(new HostInfoFactory(), new Ralnovex.Common.Utils.Adapters.IO.DirectoryInfoFactory(), new Ralnovex.Common.Utils.Adapters.DateTimeFactory(), new Ralnovex.Common.Utils.Adapters.Threading.DelayFactory());
            var context = new ModuleContext(new ModuleName("Diagnostics", new Version(8, 2, 0, 0)), new RecordingRouterManager(routed, reports), stop.Token);
            handler.Initialize(context);
            // 299 samples plus the one that Poll takes make 300 one-second samples, five minutes;
            // Assert.Empty below checks that the list is cleared after the report.
            var samples = new System.Collections.Generic.List<float>(Enumerable.Repeat(50f, 299));
            handler.Poll(samples, context);

            var metrics = MessageEnvelopeFactory.Default.ReadContentAs<HostMetricMessage>(NextReport<HostMetricMessage>()).Metrics;
            Assert.Contains(metrics, metric => metric.Name == "Cpu.OneMinuteAverage");
            Assert.Contains(metrics, metric => metric.Name == "Memory.Physical.TotalBytes" && ulong.Parse(metric.Value) > 0);
            Assert.Contains(metrics, metric => metric.Name.StartsWith("Volume", StringComparison.Ordinal));
            Assert.Empty(samples);
        }

        [Fact]
        public void AnOptionAsPingTargetIsRefused()
        {
            // A target that starts with a dash must make Handle throw rather than run ping.
            Assert.ThrowsAny<Exception>(() => module.Handle(Envelope(new PingRequest { Target = "-f", Timeout = TimeSpan.FromSeconds(30) }, "Ping"), stop.Token));
        }

        private IMessageEnvelope NextReport<T>()
        {
            IMessageEnvelope report;
            do
            {
                // Each take waits up to 60 s, and reports of other types are dropped for good.
                Assert.True(reports.TryTake(out report, TimeSpan.FromSeconds(60)), "no " + typeof(T).Name + " reported");
            }
            while (!MessageEnvelopeFactory.Default.HasContentType<T>(report));
            return report;
        }

        private IMessageEnvelope Send(object content, string action)
        {
            module.Handle(Envelope(content, action), stop.Token);
            // Takes the first routed envelope whatever its type, so each call expects exactly one
            // reply per request.
            Assert.True(routed.TryTake(out var reply, TimeSpan.FromSeconds(60)), "no reply routed");
            return reply;
        }

        private static IMessageEnvelope Envelope(object content, string action)
        {
            var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(content);
            // The gateway source is what makes replies land in routed.
            envelope.Header.Source = Gateway;
            envelope.Header.Destination = AgentUri.Parse("agent://ABC234/Diagnostics/8.2.0.0/" + action);
            return envelope;
        }

        public void Dispose()
        {
            // The module is not waited for here; cancelling only signals its work to end.
            stop.Cancel();
        }

        private sealed class RecordingRouterManager : IRouterManager, IMessageRouter
        {
            private readonly BlockingCollection<IMessageEnvelope> routed;
            private readonly BlockingCollection<IMessageEnvelope> reports;

            public RecordingRouterManager(BlockingCollection<IMessageEnvelope> routed, BlockingCollection<IMessageEnvelope> reports)
            {
                this.routed = routed;
                this.reports = reports;
            }

            /// <summary>
            /// Every message goes to this same router.
            /// </summary>
            public IMessageRouter GetRouter(IMessageEnvelope message) => this;

            public void RouteAsync(IMessageEnvelope message)
            {
                // Replies go back to the sender; the module's own reports go to any gateway.
                if (message.Header.Destination.ToString().StartsWith("gateway://standin", StringComparison.OrdinalIgnoreCase)) routed.Add(message);
                else reports.Add(message);
            }

            /// <summary>
            /// Only the fire-and-forget path is recorded; a module calling Route would fail the
            /// test with this exception.
            /// </summary>
            public Task<IMessageEnvelope> Route(IMessageEnvelope message, CancellationToken cancellationToken) => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.Routers;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.Diagnostics.Contracts;
using Ralnovex.Agent.Modules.Diagnostics.Contracts.Commands;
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
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly IAgentModule module;

        public DiagnosticsModuleTests()
        {
            // ping.exe and tracert.exe are found on the PATH, as the start commands set it.
            var windows = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/windows"));
            Environment.SetEnvironmentVariable("PATH", windows + ":" + Environment.GetEnvironmentVariable("PATH"));
            var create = typeof(DiagnosticsAgentService).GetMethod("CreateModule", BindingFlags.Instance | BindingFlags.NonPublic);
            module = (IAgentModule)create.Invoke(new DiagnosticsAgentService(), new object[] { stop.Token });
            module.Initialize(new ModuleContext(new ModuleName("Diagnostics", new Version(8, 2, 0, 0)), new RecordingRouterManager(routed), stop.Token));
        }

        [Fact]
        public void EchoSendsTheEnvelopeBackToItsSource()
        {
            var request = Envelope(new CounterRequest { Id = 7 }, "Echo");
            var identifier = request.Header.Identifier;
            module.Handle(request, stop.Token);
            Assert.True(routed.TryTake(out var reply, TimeSpan.FromSeconds(60)), "no reply routed");
            Assert.Same(request, reply);
            Assert.Equal(Gateway, reply.Header.Destination);
            Assert.Equal(identifier, reply.Header.CorrelationIdentifier);
        }

        [Fact]
        public void ClockDriftIsStampedAndAnswered()
        {
            var before = DateTime.UtcNow;
            var reply = MessageEnvelopeFactory.Default.ReadContentAs<ClockDriftMessage>(Send(new ClockDriftMessage(), "ClockDrift"));
            Assert.InRange(reply.RequestPacketReceiveTime, before, DateTime.UtcNow);
            Assert.True(reply.ResponsePacketTransmissionTime >= reply.RequestPacketReceiveTime);
        }

        [Fact]
        public void PingAndTraceRouteRunAndReportTheirOutput()
        {
            var ping = MessageEnvelopeFactory.Default.ReadContentAs<CommandResponse>(Send(new PingRequest { Target = "127.0.0.1", Timeout = TimeSpan.FromSeconds(30) }, "Ping"));
            Assert.Equal(0, ping.ExitCode);
            Assert.Contains("4 received", ping.StandardOutput);

            var trace = MessageEnvelopeFactory.Default.ReadContentAs<CommandResponse>(Send(new TraceRouteRequest { Target = "127.0.0.1", Timeout = TimeSpan.FromSeconds(30) }, "Trace"));
            Assert.Contains(" 1  127.0.0.1", trace.StandardOutput);

            var unknown = MessageEnvelopeFactory.Default.ReadContentAs<CommandResponse>(Send(new PingRequest { Target = "no-such-host.invalid", Timeout = TimeSpan.FromSeconds(30) }, "Ping"));
            Assert.NotEqual(0, unknown.ExitCode);
        }

        [Fact]
        public void AnOptionAsPingTargetIsRefused()
        {
            Assert.ThrowsAny<Exception>(() => module.Handle(Envelope(new PingRequest { Target = "-f", Timeout = TimeSpan.FromSeconds(30) }, "Ping"), stop.Token));
        }

        private IMessageEnvelope Send(object content, string action)
        {
            module.Handle(Envelope(content, action), stop.Token);
            Assert.True(routed.TryTake(out var reply, TimeSpan.FromSeconds(60)), "no reply routed");
            return reply;
        }

        private static IMessageEnvelope Envelope(object content, string action)
        {
            var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(content);
            envelope.Header.Source = Gateway;
            envelope.Header.Destination = AgentUri.Parse("agent://ABC234/Diagnostics/8.2.0.0/" + action);
            return envelope;
        }

        public void Dispose()
        {
            stop.Cancel();
        }

        private sealed class RecordingRouterManager : IRouterManager, IMessageRouter
        {
            private readonly BlockingCollection<IMessageEnvelope> routed;

            public RecordingRouterManager(BlockingCollection<IMessageEnvelope> routed)
            {
                this.routed = routed;
            }

            public IMessageRouter GetRouter(IMessageEnvelope message) => this;

            public void RouteAsync(IMessageEnvelope message)
            {
                // Only replies count; the module's own periodic reports to the gateway are left out.
                if (message.Header.Destination.ToString().StartsWith("gateway://standin", StringComparison.OrdinalIgnoreCase)) routed.Add(message);
            }

            public Task<IMessageEnvelope> Route(IMessageEnvelope message, CancellationToken cancellationToken) => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net.Appender;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.Routers;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.Poller.Contracts;
using Ralnovex.Agent.Modules.Poller.Handlers.Lifetime;
using Ralnovex.Common.Utils.Adapters.Diagnostics;
using Ralnovex.Common.Utils.Adapters.IO;
using Ralnovex.Common.Utils.Adapters.Threading;
using Xunit;

namespace Ralnovex.Agent.Modules.Poller.Tests
{
    /// <summary>
    /// The module as HandlerFactory builds it, fed envelopes from the server as the agent hands
    /// them on (the source host names the server, here "localhost"), with what it routes
    /// collected. The poller is the stand-in of stubs/pollercli, beside the tests: the program
    /// looks for it beside the running program, which here is the SDK's test host. The
    /// relay's server is an https listener on localhost:443 with the certificate of
    /// stubs/gateway-tls.sh. The module's ports (86, 87, 443) are fixed, so the tests run one at a
    /// time.
    /// </summary>
    [Collection("Poller ports")]
    public sealed class PollerModuleTests : IClassFixture<PollerModuleTests.RunningModule>
    {
        private readonly RunningModule running;

        public PollerModuleTests(RunningModule running)
        {
            this.running = running;
        }

        [Fact]
        public void TheConfiguredPollerRunsWithTheAgentsSettingsAndATokenlessConfigurationAsksForAToken()
        {
            var ini = File.ReadAllLines(Path.Combine(running.Environment.GetPollerDataPath(RunningModule.PollerName), "poller.ini"));
            Assert.Equal(new[] { "snmpQueueLength=50", "server=127.0.0.1:86", "forceHttpRagConnect=1", "hlserver=localhost", "AgentAuthentication=token-1" }, ini.Take(5));
            // Only the prefix is checked, because the PerfMonFilePath value depends on the
            // machine's environment.
            Assert.StartsWith("PerfMonFilePath=", ini[5]);

            // This is set by RecordingRouterManager when the module routes a
            // PollerConfigurationRequest with ResetToken. It can come after construction, so the
            // test waits up to 30 s.
            Assert.True(running.ResetTokenRequested.Wait(TimeSpan.FromSeconds(30)), "no new token requested");
        }

        [Fact]
        public void PollerTaskCommandsAreAnsweredByThePoller()
        {
            var list = running.Send<PollerTaskListResponse>(new PollerTaskListRequest { Timeout = TimeSpan.FromSeconds(10) });
            Assert.Equal("", list.ErrorMessage);
            Assert.Equal(RunningModule.PollerName, list.List.Single().Name);

            var details = running.Send<PollerTaskDetailsResponse>(new PollerTaskDetailsRequest { PollerTaskId = 1, Timeout = TimeSpan.FromSeconds(10) });
            Assert.Contains("AgentAuthentication=token-1", details.Details);
            Assert.Equal("No task 9", running.Send<PollerTaskDetailsResponse>(new PollerTaskDetailsRequest { PollerTaskId = 9, Timeout = TimeSpan.FromSeconds(10) }).ErrorMessage);

            Assert.Equal("", running.Send<PollerTaskRevalidateResponse>(new PollerTaskRevalidateRequest { PollerTaskId = 1, Timeout = TimeSpan.FromSeconds(10) }).ErrorMessage);
            Assert.Equal("50", running.Send<PollerTaskSetOptionResponse>(new PollerTaskSetOptionRequest { OptionName = "snmpQueueLength", OptionValue = "80", Timeout = TimeSpan.FromSeconds(10) }).PreviousValue);
        }

        [Fact]
        public async Task TheRelayForwardsThePollersCallsAndLogsItsMessages()
        {
            using (var client = new HttpClient())
            {
                // The upstream echoes the method and the URL it received. The expected string
                // therefore shows that the relay sent the call over https to the source host,
                // localhost, with path and query intact.
                var relayed = await client.GetStringAsync("http://127.0.0.1:86/bin/api/gateway/poller/tasks?page=2");
                Assert.Equal("GET https://localhost/bin/api/gateway/poller/tasks?page=2", relayed);

                var logged = await client.PostAsync("http://127.0.0.1:86/bin/api/gateway/poller/logmessages", new StringContent("{\"warnMessages\":[\"disk nearly full\"]}", Encoding.UTF8, "application/json"));
                // The relay answers the log post itself with 204. It does not forward the post to
                // the upstream, whose echo would carry a body.
                Assert.Equal(HttpStatusCode.NoContent, logged.StatusCode);
            }

            var pollerLog = running.Log.GetEvents().Where(e => e.LoggerName == "SNMP_LOG_POLLER").ToList();
            Assert.Contains(pollerLog, e => e.Level == log4net.Core.Level.Warn && (string)e.MessageObject == "disk nearly full");
            Assert.Contains(pollerLog, e => ((string)e.MessageObject).StartsWith("Poller " + RunningModule.PollerName + " started", StringComparison.Ordinal));
        }

        /// <summary>
        /// The module with a poller started from a configuration, and the relay's server.
        /// </summary>
        public sealed class RunningModule : IDisposable
        {
            public const string PollerName = "test-poller";
            /// <summary>
            /// The host of this URI, localhost, is what the ini's hlserver line and the relay's
            /// forwarded calls expect.
            /// </summary>
            private static readonly AgentUri Server = AgentUri.Parse("gateway://localhost/AgentPoller/8.2.0.0");
            /// <summary>
            /// This holds every routed envelope except configuration requests. Send drains it in
            /// order.
            /// </summary>
            private readonly BlockingCollection<IMessageEnvelope> routed = new BlockingCollection<IMessageEnvelope>();
            private readonly CancellationTokenSource stop = new CancellationTokenSource();
            private readonly HttpListener upstream = new HttpListener();
            /// <summary>
            /// This records each process the lifetime handler starts, so Dispose can kill it.
            /// </summary>
            private readonly StartedProcesses pollers = new StartedProcesses();
            private readonly IAgentModule module;

            public RunningModule()
            {
                Log = new MemoryAppender();
                log4net.Config.BasicConfigurator.Configure(Log);
                Environment = new PollerEnvironment(new DirectoryInfoFactory());
                Directory.CreateDirectory(Environment.GetPollerModuleDataPath());
                File.Delete(Path.Combine(Environment.GetPollerModuleDataPath(), "configuration.json"));
                StartUpstream();

                module = new PollerModule(new[] { CreatePollerLifetimeHandler(stop.Token), HandlerFactory.CreatePollerStateHandler() });
                module.Initialize(new ModuleContext(new ModuleName("AgentPoller", new Version(8, 2, 0, 0)), new RecordingRouterManager(this), stop.Token));

                // A configuration without a token, with none cached, gets none started.
                module.Handle(Envelope(new PollerConfigurationResponse { Pollers = { Poller() } }), stop.Token);
                // Only this second configuration carries a token. The first one, handled above
                // with no cached token, must start no poller.
                var configuration = new PollerConfigurationResponse { Token = "token-1", Pollers = { Poller() } };
                configuration.Pollers[0].Settings.Add(new ConfigurationSetting("Server", "elsewhere:1"));

                // A relay that cannot open, its port being taken, opens with the next configuration.
                var taken = new TcpListener(IPAddress.Loopback, 86);
                // Holding port 86 here makes the relay fail to open for the first token
                // configuration. Stopping the listener frees the port for the second one.
                taken.Start();
                module.Handle(Envelope(configuration), stop.Token);
                taken.Stop();
                module.Handle(Envelope(configuration), stop.Token);
                WaitForPoller();
            }

            public MemoryAppender Log { get; }

            public PollerEnvironment Environment { get; }

            public ManualResetEventSlim ResetTokenRequested { get; } = new ManualResetEventSlim();

            /// <summary>
            /// Send handles the request, then takes routed envelopes one at a time, each within 30
            /// s, and discards those of other types until one of type T arrives. A 30 s gap fails
            /// the assertion, naming T.
            /// </summary>
            public T Send<T>(object request)
            {
                module.Handle(Envelope(request), stop.Token);
                IMessageEnvelope reply;
                do
                {
                    Assert.True(routed.TryTake(out reply, TimeSpan.FromSeconds(30)), "no " + typeof(T).Name);
                }
                while (!MessageEnvelopeFactory.Default.HasContentType<T>(reply));
                return MessageEnvelopeFactory.Default.ReadContentAs<T>(reply);
            }

            public void Dispose()
            {
                // Cancelling stops the poller on this thread, waiting the 45 s it is given to stop by
                // itself, so the poller this test started is killed meanwhile.
                var stopping = Task.Run(stop.Cancel);
                // Each process started through the recorded factory is killed. Kill throws
                // InvalidOperationException for a process that has already exited, which is
                // ignored.
                foreach (var poller in pollers)
                {
                    try
                    {
                        poller.Kill();
                    }
                    catch (InvalidOperationException)
                    {
                        // It has exited already.
                    }
                }

                // The cancel task is awaited before module.Wait, so the stop sequence it started
                // has finished first.
                stopping.Wait();
                module.Wait();
                upstream.Close();
                // The poller's data folder and the cached configuration are removed, so the next
                // run starts without a cached token, as the constructor's first envelope requires.
                Directory.Delete(Environment.GetPollerDataPath(PollerName), true);
                File.Delete(Path.Combine(Environment.GetPollerModuleDataPath(), "configuration.json"));
            }

            /// <summary>
            /// As HandlerFactory.CreatePollerLifetimeHandler, with the poller found beside the tests.
            /// </summary>
            private IAgentModule CreatePollerLifetimeHandler(CancellationToken cancellationToken)
            {
                var directoryInfoFactory = new DirectoryInfoFactory();
                var fileStreamFactory = new FileStreamFactory();
                var environment = new PollerBesideTheTests(Environment);
                // The 45 s here is the stop wait that Dispose's comment relies on. Processes go
                // through the recording factory.
                var processFactory = new PollerProcessFactory(TimeSpan.FromSeconds(45), pollers, new DelayFactory(), environment);
                var taskFactory = new PollerTaskFactory(processFactory, environment, new IniFileSettingsWriter(fileStreamFactory, directoryInfoFactory));
                var watchManager = new WatchManager<PollerConfiguration>(taskFactory, new PollerConfigurationEqualityComparer(), cancellationToken);
                var repository = new ConfigurationRepository<PollerConfigurationResponse>(Path.Combine(Environment.GetPollerModuleDataPath(), "configuration.json"), fileStreamFactory, directoryInfoFactory);
                return new PollerLifetimeHandler(repository, watchManager, new DelayFactory(), environment, TimeSpan.FromMinutes(10), TimeSpan.FromSeconds(60));
            }

            private static PollerConfiguration Poller()
            {
                var poller = new PollerConfiguration { Name = PollerName };
                poller.Settings.Add(new ConfigurationSetting("snmpQueueLength", "50"));
                return poller;
            }

            private static IMessageEnvelope Envelope(object content)
            {
                var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(content);
                envelope.Header.Source = Server;
                envelope.Header.Destination = AgentUri.Parse("agent://ABC234/AgentPoller/8.2.0.0/Test");
                return envelope;
            }

            private static void WaitForPoller()
            {
                // The loop makes up to 100 attempts, 200 ms apart, about 20 s plus connect time,
                // before giving up.
                for (var tries = 0; tries < 100; tries++)
                {
                    using (var client = new TcpClient())
                    {
                        try
                        {
                            client.Connect(IPAddress.Loopback, 87);
                            return;
                        }
                        catch (SocketException)
                        {
                            Thread.Sleep(200);
                        }
                    }
                }

                throw new TimeoutException("The poller did not start.");
            }

            /// <summary>
            /// The relay's server answers with the method and address it was asked for.
            /// </summary>
            private void StartUpstream()
            {
                // The same config folder is set in this process before the listener starts and in
                // the script's environment, so the certificate the script sets up and the listener
                // share one folder.
                var config = Path.Combine(Path.GetTempPath(), "poller-tests-config");
                System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                // The script path climbs five folders from the test output directory to reach
                // stubs. A non-zero exit of the script fails the fixture.
                var script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/gateway-tls.sh"));
                var tls = new ProcessStartInfo(script, "443") { UseShellExecute = false };
                tls.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
                using (var process = Process.Start(tls))
                {
                    process.WaitForExit();
                    Assert.Equal(0, process.ExitCode);
                }

                upstream.Prefixes.Add("https://localhost:443/");
                upstream.Start();
                Task.Run(() =>
                {
                    while (upstream.IsListening)
                    {
                        var context = upstream.GetContext();
                        var answer = Encoding.UTF8.GetBytes(context.Request.HttpMethod + " https://" + context.Request.Headers["Host"] + context.Request.RawUrl);
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                });
            }

            private sealed class PollerBesideTheTests : IPollerEnvironment
            {
                private readonly IPollerEnvironment environment;

                public PollerBesideTheTests(IPollerEnvironment environment)
                {
                    this.environment = environment;
                }

                /// <summary>
                /// Only the executable path is replaced, pointing into the test output folder.
                /// Every other path comes from the wrapped environment.
                /// </summary>
                public string GetCliPollerExePath() => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pollercli.exe");

                public string GetGuiPollerInstallPath() => environment.GetGuiPollerInstallPath();

                public string GetCliPollerInstallPath() => environment.GetCliPollerInstallPath();

                public string GetPollerModuleDataPath() => environment.GetPollerModuleDataPath();

                public string GetPerformanceMonitorIniPath() => environment.GetPerformanceMonitorIniPath();

                public string GetPollerDataPath(string name) => environment.GetPollerDataPath(name);

                public bool IsGuiPollerInstalled() => environment.IsGuiPollerInstalled();
            }

            /// <summary>
            /// Starts processes as the module's ProcessFactory does, and keeps them so that the test can end its own.
            /// </summary>
            private sealed class StartedProcesses : ConcurrentBag<IProcess>, IProcessFactory
            {
                private readonly ProcessFactory factory = new ProcessFactory();

                public IProcess Create(ProcessStartInfo startInfo, bool enableRaisingEvents)
                {
                    var process = factory.Create(startInfo, enableRaisingEvents);
                    Add(process);
                    return process;
                }

                /// <summary>
                /// Processes looked up by id are not added to the bag, so Dispose kills only the
                /// ones this factory started.
                /// </summary>
                public IProcess Create(int processIdentifier) => factory.Create(processIdentifier);
            }

            private sealed class RecordingRouterManager : IRouterManager, IMessageRouter
            {
                private readonly RunningModule running;

                public RecordingRouterManager(RunningModule running)
                {
                    this.running = running;
                }

                /// <summary>
                /// Every envelope is routed through this same object, so all of them reach
                /// RouteAsync.
                /// </summary>
                public IMessageRouter GetRouter(IMessageEnvelope message) => this;

                public void RouteAsync(IMessageEnvelope message)
                {
                    // Configuration requests never reach routed. The ones with ResetToken only
                    // signal the fixture, and the rest are dropped, so Send never sees them.
                    if (MessageEnvelopeFactory.Default.HasContentType<PollerConfigurationRequest>(message))
                    {
                        if (MessageEnvelopeFactory.Default.ReadContentAs<PollerConfigurationRequest>(message).ResetToken)
                        {
                            running.ResetTokenRequested.Set();
                        }
                    }
                    else
                    {
                        running.routed.Add(message);
                    }
                }

                public Task<IMessageEnvelope> Route(IMessageEnvelope message, CancellationToken cancellationToken) => throw new NotSupportedException();

                public void Dispose()
                {
                }
            }
        }
    }
}

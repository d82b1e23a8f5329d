/*
 * Runs GatewayMessageDispatcher either against Ralnovex.Gateway.StandIn.exe under mono on a free
 * local port or against a hand-written TCP listener, and checks authentication, delivery and the
 * handling of an unreadable batch. Each test instance starts that gateway process and polls its
 * port for up to 30 seconds; Dispose kills it. Agent registrations and messages queued at the
 * gateway go through one-shot runs of the same program on a per-instance data folder.
 * RunDispatcherAsync wires the dispatcher to the MSMQ broker, gateway and poison queues and runs
 * it for a fixed time or until a task completes. It then cancels the dispatcher and waits up to 30
 * seconds for it to stop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Framework.Gateway;
using Ralnovex.Agent.Framework.Modules.Messages;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Messaging.Msmq;
using Ralnovex.Agent.Messaging.Serialisation;
using Ralnovex.Agent.Security;
using Ralnovex.Common.Messaging;
using Ralnovex.Common.Messaging.Http;
using Ralnovex.Common.Messaging.Msmq;
using Xunit;

namespace Ralnovex.Agent.Tests
{
    /// <summary>
    /// The agent's gateway dispatcher against the gateway stand-in (stubs/Gateway), run as the
    /// program a person would run.
    /// </summary>
    public class GatewayDispatcherTests : IDisposable
    {
        /// <summary>
        /// Shared by the tests and RunDispatcherAsync, so the test and the dispatcher open the same
        /// broker, gateway and poison queue paths.
        /// </summary>
        private static readonly IMessageQueuePathBuilder<AgentQueue> paths = MsmqPathBuilderFactory.Agent.GetMessageQueuePathBuilder(false);
        /// <summary>
        /// A separate data folder per instance, so the agents registered in one test are not seen
        /// by another.
        /// </summary>
        private readonly string data = Path.Combine(QueueEnvironment.Root, "gateway-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Chosen once at construction and used both for the gateway's listening URL and as the
        /// dispatcher's default server address.
        /// </summary>
        private readonly int port = FreePort();
        private readonly Process gateway;

        public GatewayDispatcherTests()
        {
            QueueEnvironment.Clear();
            gateway = Process.Start(StandIn("serve --url http://127.0.0.1:" + port + "/"));
            // Polls every 200 ms for up to 30 seconds. If the port never opens, the constructor
            // still returns, and the failure shows up in the first dispatcher run instead.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (!Listening() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(200);
            }
        }

        [Fact]
        public async Task IssuedCodeIsAcceptedAndAWrongKeyIsRefused()
        {
            // register prints the agent's activation code; Trim drops the trailing newline before
            // parsing.
            var code = ActivationCode.Parse(GatewayCommand("register ABC234 --display Lab").Trim());

            var wrongKey = new GatewayHmacCredentials(code);
            // Replaces the key the code carries with a different 32-byte key, so the signed
            // request is expected to be refused with 401.
            wrongKey.SetCredentials(new byte[32]);
            Assert.Equal(HttpStatusCode.Unauthorized, await FirstAnswerAsync(wrongKey));

            var issued = new GatewayHmacCredentials(code);
            Assert.Equal(HttpStatusCode.OK, await FirstAnswerAsync(issued));
            // After the 200 answer, the credentials are expected to hold an HMAC key.
            Assert.NotNull(issued.HMACKey);
        }

        [Fact]
        public async Task BatchIsQueuedTogetherAndAReplyLeavesTheGatewayQueueOnlyWhenAccepted()
        {
            // The same agent is registered twice. The refused run below relies on the first code
            // no longer being accepted once the second is issued.
            var replaced = ActivationCode.Parse(GatewayCommand("register BCD345").Trim());
            var code = ActivationCode.Parse(GatewayCommand("register BCD345").Trim());
            var factory = MsmqFactory.Default;
            var serialiser = MessageEnvelopeMsmqSerialiser.Instance;
            using (var broker = factory.OpenReceiver(paths.GetMessageQueuePath(AgentQueue.Broker), serialiser))
            using (var outgoing = factory.OpenReceiver(paths.GetMessageQueuePath(AgentQueue.Gateway), serialiser))
            {
                var reply = MessageEnvelopeFactory.Default.CreateMessageEnvelope(new TestMessage { Result = true });
                reply.Header.Destination = AgentUri.Parse("gateway://standin/Gateway/8.2.0.0");
                using (var sender = factory.OpenSender(paths.GetMessageQueuePath(AgentQueue.Broker), serialiser))
                {
                    sender.Enqueue(reply);
                }

                // The reply is taken from the broker within 10 seconds and moved to the gateway
                // queue, which the dispatcher opens as its source of outgoing messages.
                broker.MoveTo((await broker.WaitAsync(TimeSpan.FromSeconds(10))).MessageHandle, outgoing);

                // Refused: the reply stays on the gateway queue.
                await RunDispatcherAsync(new GatewayHmacCredentials(replaced), TimeSpan.FromSeconds(4));
                // A zero-timeout wait that does not time out means the reply is still on the
                // gateway queue after the refused run.
                Assert.False((await outgoing.WaitAsync(TimeSpan.Zero)).IsTimedOut);

                // Two messages are queued at the gateway for BCD345; after the accepted run, the
                // broker enumerator below expects exactly these two.
                GatewayCommand("send BCD345 agent://BCD345/Proxy/8.2.0.0/Test \"Ralnovex.Agent.Framework.Modules.Messages.TestMessage, Ralnovex.Agent\"");
                GatewayCommand("send BCD345 agent://BCD345/Proxy/8.2.0.0/Test \"Ralnovex.Agent.Framework.Modules.Messages.TestMessage, Ralnovex.Agent\"");
                // An 8-second run with the current code; the reply is expected to be accepted and
                // to leave the gateway queue.
                await RunDispatcherAsync(new GatewayHmacCredentials(code), TimeSpan.FromSeconds(8));

                Assert.True((await outgoing.WaitAsync(TimeSpan.Zero)).IsTimedOut);
                Assert.Contains("TestMessage", GatewayCommand("list BCD345"));
                // Exactly two broker messages: the two fetched from the gateway, because the reply
                // was moved off the broker earlier.
                using (var enumerator = broker.GetMessageQueueEnumerator())
                {
                    Assert.True(enumerator.MoveNext());
                    Assert.True(enumerator.MoveNext());
                    Assert.False(enumerator.MoveNext());
                }
            }
        }

        [Fact]
        public async Task ABatchThatCannotBeReadIsAskedForAgain()
        {
            var credentials = new GatewayHmacCredentials(ActivationCode.Parse(GatewayCommand("register CDE456").Trim()));
            // A different 32-byte key; the local listener below does not check signatures, so the
            // key's value plays no part in this test.
            credentials.SetCredentials(new byte[32]);
            // Port 0 lets the system choose the port; this listener answers raw HTTP in place of
            // the gateway.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var asked = new System.Collections.Concurrent.ConcurrentQueue<string>();
            var polls = 0;
            var batchSent = false;
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    using (var client = await server.AcceptTcpClientAsync())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream);
                        var line = await reader.ReadLineAsync();
                        // A connection closed before sending a request line is skipped.
                        if (line == null)
                        {
                            continue;
                        }

                        asked.Enqueue(line);
                        // Reads and discards header lines up to the blank line that ends them; any
                        // request body is ignored.
                        while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
                        {
                        }

                        // The first poll (after its probe) gets a batch whose body is not the
                        // multipart it says it is.
                        var batch = line.Contains("lastMessageId=") && ++polls == 2;
                        // Only the second request whose line contains lastMessageId= gets the
                        // batch, and every other request gets 204. For example, polls 1 gets 204,
                        // polls 2 gets the batch, and polls 3 gets 204 again.
                        batchSent |= batch;
                        // The batch claims multipart/mixed with boundary b and ETag 7, but its
                        // 7-byte body "garbage" holds no boundary, so it cannot be parsed.
                        var answer = System.Text.Encoding.ASCII.GetBytes(batch
                            ? "HTTP/1.1 200 OK\r\nETag: \"7\"\r\nContent-Type: multipart/mixed; boundary=b\r\nContent-Length: 7\r\nConnection: close\r\n\r\ngarbage"
                            : "HTTP/1.1 204 No Content\r\nConnection: close\r\n\r\n");
                        await stream.WriteAsync(answer, 0, answer.Length);
                    }
                }
            });

            // Four seconds with one-second minimum retry periods leaves time for the failed batch
            // and the polls that follow it.
            await RunDispatcherAsync(credentials, TimeSpan.FromSeconds(4), server: new Uri("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/"));
            server.Stop();

            Assert.True(batchSent);
            // No later poll asks from message 7: the ETag of a batch that could not be read is not
            // taken as the last message id.
            Assert.DoesNotContain(asked, line => line.Contains("lastMessageId=7"));
        }

        private async Task<HttpStatusCode> FirstAnswerAsync(GatewayHmacCredentials credentials)
        {
            var answer = new TaskCompletionSource<HttpStatusCode>();
            // The handler completes answer with the first response's status; passing answer.Task
            // as until ends the run as soon as that happens, or else after 10 seconds.
            await RunDispatcherAsync(credentials, TimeSpan.FromSeconds(10), dispatcher =>
                dispatcher.ResponseReceived += (sender, e) => answer.TrySetResult(e.Response.StatusCode), answer.Task);
            return await answer.Task;
        }

        private async Task RunDispatcherAsync(GatewayHmacCredentials credentials, TimeSpan time, Action<GatewayMessageDispatcher> watch = null, Task until = null, Uri server = null)
        {
            // One-second minimum retry periods let the short runs retry after communication
            // errors, 401 and 403 within their 4 to 10 seconds.
            var settings = new HttpSettings
            {
                ServerAddress = server ?? new Uri("http://127.0.0.1:" + port + "/"),
                GatewayMessageApiPath = "api/agent/messages",
                MinCommunicationErrorRetryPeriod = TimeSpan.FromSeconds(1),
                MinUnauthorisedRetryPeriod = TimeSpan.FromSeconds(1),
                MinForbiddenRetryPeriod = TimeSpan.FromSeconds(1),
            };
            var factory = MsmqFactory.Default;
            var serialiser = MessageEnvelopeMsmqSerialiser.Instance;
            // The dispatcher gets the broker queue as the sender for messages it receives, the
            // gateway queue as the receiver it sends from, and the poison queue.
            using (var cancellation = new CancellationTokenSource())
            using (var dispatcher = new GatewayMessageDispatcher(settings, credentials,
                       factory.OpenSender(paths.GetMessageQueuePath(AgentQueue.Broker), serialiser),
                       factory.OpenReceiver(paths.GetMessageQueuePath(AgentQueue.Gateway), serialiser),
                       factory.OpenReceiver(paths.GetMessageQueuePath(AgentQueue.Poison), serialiser),
                       credentials.ActivationCode.AgentName, cancellation.Token))
            {
                // Handlers are attached before the task starts, so the first response cannot be
                // missed.
                watch?.Invoke(dispatcher);
                // Task.Start throws on a task that has already started, so dispatcher.Task is
                // expected to be handed out unstarted.
                dispatcher.Task.Start();
                // Ends after time, or earlier when until completes; with no until, the second
                // delay lasts as long as the first.
                await Task.WhenAny(Task.Delay(time), until ?? Task.Delay(time));
                cancellation.Cancel();
                // Gives the dispatcher up to 30 seconds to notice cancellation before it is
                // disposed.
                await Task.WhenAny(dispatcher.Task, Task.Delay(TimeSpan.FromSeconds(30)));
            }
        }

        private ProcessStartInfo StandIn(string arguments) => StandIn(arguments, data);

        private static ProcessStartInfo StandIn(string arguments, string data)
        {
            // Runs the gateway program under mono with the data folder as the last argument;
            // output is redirected so GatewayCommand can read it.
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ralnovex.Gateway.StandIn.exe") + " " + arguments + " --data " + data)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            return start;
        }

        private string GatewayCommand(string arguments) => GatewayCommand(arguments, data);

        /// <summary>
        /// Runs a command of the gateway stand-in on the data folder given; returns what it printed.
        /// </summary>
        internal static string GatewayCommand(string arguments, string data)
        {
            using (var process = Process.Start(StandIn(arguments, data)))
            {
                // Reading all output before WaitForExit keeps a full output pipe from blocking the
                // child process.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private bool Listening()
        {
            try
            {
                using (var client = new TcpClient())
                {
                    // A successful connect means the gateway is accepting connections; the client
                    // is closed at once.
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The port the system assigned for port 0; stopping the listener frees it for the
            // gateway to bind.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Waiting after Kill lets the process end and release its port before the next test
            // instance starts another.
            gateway.Kill();
            gateway.WaitForExit();
        }
    }
}

/*
 * Runs a Windows service whose module relays UDP datagrams for remote agents. The service builds a
 * module holding one handler. For each UdpProxyRequest, the handler resolves the destination,
 * sends the payload from a new UdpClient and waits for one reply datagram. The reply bytes, or an
 * error text, go back as a UdpProxyResponse to the gateway of the request's source module, with
 * the request's Context and time-to-live. Waiting is bounded by the message's time-to-live, or one
 * minute if it has none, and by the handler's cancellation token.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.Proxy.Contracts;
using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Modules.Proxy
{
    [ExcludeFromCodeCoverage]
    internal static class Program
    {
        private static void Main()
        {
            // The framework logs before this assembly does, so the configuration is read here.
            log4net.Config.XmlConfigurator.Configure();
            WindowsService.Run<ProxyAgentService>();
        }
    }

    internal sealed class ProxyAgentService : AgentModuleService
    {
        protected override ModuleName ModuleName
        {
            get { return new ModuleName("Proxy", Version); }
        }

        protected override IAgentModule CreateModule(CancellationToken cancellationToken)
        {
            var handlers = new IAgentModule[]
            {
                new ProxyHandler(),
            };

            return new ProxyModule(handlers);
        }
    }

    internal sealed class ProxyHandler : AgentMessageHandler
    {
        /// <summary>
        /// Used only when the request header carries no TimeToLive.
        /// </summary>
        private static readonly TimeSpan DefaultReceiveTimeout = TimeSpan.FromMinutes(1);

        [KnownMessageType]
        public void HandleRequest(UdpProxyRequest request, CancellationToken cancellationToken)
        {
            // Read once here, so the background task posts replies against the envelope that was
            // current when this request arrived.
            var message = Message;

            // The handler returns at once and the task is not awaited, so results reach the sender
            // only through Post. If cancellationToken is already cancelled, Task.Run never starts
            // the task and no response is posted.
            Task.Run(async () =>
            {
                // ReceiveAsync takes no token, so the registration below closes the client when
                // either token fires, which makes a pending send or receive throw and reach the
                // catch.
                using (var client = new System.Net.Sockets.UdpClient())
                using (var timeoutTokenSource = new CancellationTokenSource(message.Header.TimeToLive ?? DefaultReceiveTimeout))
                using (var linkTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token))
                using (linkTokenSource.Token.Register(() => client.Close()))
                {
                    try
                    {
                        var endpoint = await GetEndpointAsync(request.Destination);
                        var response = await SendRequestAsync(request, endpoint, client);
                        Post(message, new UdpProxyResponse
                        {
                            Context = request.Context,
                            Payload = response,
                        });
                    }
                    catch (Exception error)
                    {
                        // Any failure after either token fired is reported as a timeout, even when
                        // the cancellation came from the handler's token rather than the
                        // time-to-live.
                        if (linkTokenSource.Token.IsCancellationRequested)
                        {
                            Post(message, new UdpProxyResponse
                            {
                                Context = request.Context,
                                Error = "Device timed out.",
                            });
                        }
                        else
                        {
                            Post(message, new UdpProxyResponse
                            {
                                Context = request.Context,
                                Error = error.Message,
                            });
                        }
                    }
                }
            }, cancellationToken);
        }

        private void Post(IMessageEnvelope message, UdpProxyResponse udpResponse)
        {
            var destination = message.Header.Source;

            // The source's host name becomes the gateway name, and its module name is kept.
            var recipient = AgentUri.CreateGatewayUri(new GatewayName(destination.HostName.Name), destination.ModuleName,
                "UdpProxyResponse");

            var response = MessageEnvelopeFactory.Default.CreateMessageEnvelope(udpResponse);
            response.Header.Destination = recipient;
            // The response expires with the request. A null time-to-live stays null.
            response.Header.TimeToLive = message.Header.TimeToLive;
            Post(response);
        }

        private async Task<byte[]> SendRequestAsync(UdpProxyRequest request, System.Net.IPEndPoint destination,
            System.Net.Sockets.UdpClient client)
        {
            Log.Debug($"SNMP request to {destination}");

            // The payload is sent once, with no retry.
            await client.SendAsync(request.Payload, request.Payload.Length, destination);

            // Takes the first datagram that arrives on the client's port. Its sender is logged but
            // not compared with the destination.
            var result = await client.ReceiveAsync();

            Log.Debug($"SNMP received {result.Buffer.Length} bytes from {result.RemoteEndPoint}");

            var buffer = new byte[result.Buffer.Length];

            // ReSharper disable once AssignNullToNotNullAttribute
            Buffer.BlockCopy(result.Buffer, 0, buffer, 0, result.Buffer.Length);

            return buffer;
        }

        private static async Task<System.Net.IPEndPoint> GetEndpointAsync(ProxyEndPoint destination)
        {
            try
            {
                System.Net.IPAddress address;

                if (System.Net.IPAddress.TryParse(destination.Host, out address))
                    return new System.Net.IPEndPoint(address, destination.Port);

                var hostEntry = await System.Net.Dns.GetHostEntryAsync(destination.Host);

                // Prefers the first IPv4 address and falls back to the first IPv6 one. First
                // throws if there is neither, and the catch below turns that into the resolution
                // error.
                var resolvedAddress = hostEntry.AddressList.FirstOrDefault(item =>
                    item.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    ?? hostEntry.AddressList.First(item =>
                        item.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6);

                return new System.Net.IPEndPoint(resolvedAddress, destination.Port);
            }
            catch
            {
                // Any failure in this method, DNS errors included, is replaced by this exception.
                // Its message becomes the Error text sent back to the requester.
                throw new Exception("Could not resolve host " + destination.Host);
            }
        }
    }

    /// <summary>
    /// Adds nothing to its base and only gives the module a concrete type built from the handler
    /// list.
    /// </summary>
    internal sealed class ProxyModule : DelegatingAgentMessageHandler
    {
        public ProxyModule(System.Collections.Generic.IList<IAgentModule> handlers)
            : base(handlers)
        {
        }
    }
}

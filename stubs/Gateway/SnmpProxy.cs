// Part of the gateway stand-in (see GatewayServer.cs): the server's SNMP proxy, which an agent's
// TechTest module reaches through a request's ProxyInfo. It listens on UDP 127.0.0.1:PORT, takes the
// redirect details ("agent#device:port") off each SNMP request with 002's own SnmpProxySupport, hands
// the request to the named agent's Proxy module as a UdpProxyRequest (queued like `send`), waits for
// the agent's UdpProxyResponse with the request's context and sends its payload back to the requester.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Ralnovex.Agent;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.Proxy.Contracts;
using Ralnovex.Agent.Snmp;

namespace Ralnovex.Gateway.StandIn
{
    internal sealed class SnmpProxy
    {
        private static readonly TimeSpan replyTimeout = TimeSpan.FromSeconds(70);
        private readonly SnmpProxySupport support = new SnmpProxySupport();
        private readonly GatewayStore store;

        public SnmpProxy(GatewayStore store)
        {
            this.store = store;
        }

        public void Start(int port, CancellationToken cancellationToken)
        {
            var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            cancellationToken.Register(listener.Close);
            Console.WriteLine("SNMP proxy listening on udp 127.0.0.1:{0}", port);
            Task.Run(async () =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var request = await listener.ReceiveAsync();
                    _ = Task.Run(() => Relay(listener, request));
                }
            });
        }

        private void Relay(UdpClient listener, UdpReceiveResult request)
        {
            try
            {
                var sequence = (Sequence)DataFactory.CreateSnmpData(request.Buffer);
                var (redirect, length) = support.DecodeProxyDetails((OctetString)sequence[sequence.Length - 1]);
                var context = Guid.NewGuid().ToString();
                var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(new UdpProxyRequest
                {
                    Context = context,
                    Payload = support.RemoveSnmpProxyDetailsFromNetworkPacket(request.Buffer, length),
                    Destination = new ProxyEndPoint { Host = redirect.TargetDevice, Port = redirect.TargetDevicePort },
                });
                envelope.Header.Source = AgentUri.CreateGatewayUri(new GatewayName("standin"), new ModuleName("SnmpProxy", new Version(8, 2, 0, 0)));
                envelope.Header.Destination = AgentUri.Parse("agent://" + redirect.AgentName + "/Proxy/8.2.0.0/Udp");
                // Ids are ticks: only what the agent posts from now on can be the answer.
                var since = DateTime.UtcNow.Ticks;
                store.Queue(redirect.AgentName, envelope);

                var deadline = DateTime.UtcNow + replyTimeout;
                while (DateTime.UtcNow < deadline)
                {
                    var response = store.Read("inbox", redirect.AgentName, since).Select(received => received.Value)
                        .Where(received => MessageEnvelopeFactory.Default.HasContentType<UdpProxyResponse>(received))
                        .Select(received => MessageEnvelopeFactory.Default.ReadContentAs<UdpProxyResponse>(received))
                        .FirstOrDefault(received => received.Context == context);
                    if (response != null)
                    {
                        Console.WriteLine("SNMP proxy: {0} -> {1}:{2} through {3}: {4}", request.RemoteEndPoint, redirect.TargetDevice, redirect.TargetDevicePort, redirect.AgentName, response.Error ?? response.Payload.Length + " bytes");
                        if (response.Payload != null)
                        {
                            listener.Send(response.Payload, response.Payload.Length, request.RemoteEndPoint);
                        }

                        return;
                    }

                    Thread.Sleep(200);
                }

                Console.WriteLine("SNMP proxy: no answer from {0}", redirect.AgentName);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("SNMP proxy: request from {0} failed: {1}", request.RemoteEndPoint, ex.Message);
            }
        }
    }
}

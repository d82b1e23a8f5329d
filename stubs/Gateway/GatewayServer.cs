// Stand-in for the cloud gateway that the agent talks to (a server that commands other machines is
// not rebuilt here). It listens on 127.0.0.1 with HttpListener and answers the agent's gateway
// dispatcher: HGA authentication (an activation code it issued, then an HMAC key it hands out, a
// wrong HMAC gets 401), long polls for the envelopes queued for the agent (204 when there are
// none, else a multipart batch, the last id as ETag, acknowledged by the next poll's
// lastMessageId), and the envelopes the agent posts, which it records. Every answer carries the
// agent's display name (x-agent-name) and the gateway's instance (x-agent-instance). Envelopes are
// read and written with the agent's own media type formatter. With a relay url (https, its
// certificate from stubs/gateway-tls.sh) it is also the server that the Poller module's relay
// forwards the poller's calls to: it prints each call and answers 200 with what it received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Messaging.Http;
using Ralnovex.Agent.Security;

namespace Ralnovex.Gateway.StandIn
{
    internal sealed class GatewayServer
    {
        private static readonly TimeSpan longPoll = TimeSpan.FromSeconds(20);
        private readonly GatewayStore store;
        private readonly string instance;

        public GatewayServer(GatewayStore store, string instance)
        {
            this.store = store;
            this.instance = instance;
        }

        public void Run(string url, string relayUrl, CancellationToken cancellationToken)
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                if (relayUrl != null)
                {
                    listener.Prefixes.Add(relayUrl);
                }

                listener.Start();
                Console.WriteLine("Gateway stand-in listening on {0} (data: {1})", url, store.Folder);
                using (cancellationToken.Register(listener.Stop))
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        HttpListenerContext context;
                        try
                        {
                            context = listener.GetContext();
                        }
                        catch (HttpListenerException) when (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                        catch (ObjectDisposedException) when (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        Task.Run(() => HandleAsync(context, cancellationToken));
                    }
                }
            }
        }

        private async Task HandleAsync(HttpListenerContext context, CancellationToken cancellationToken)
        {
            var response = context.Response;
            try
            {
                var request = ToRequestMessage(context.Request);
                if (context.Request.IsSecureConnection)
                {
                    await RelayAsync(request, response);
                    return;
                }

                var agent = Authenticate(request, out var activated);
                if (agent == null)
                {
                    Console.WriteLine("{0} {1}: 401", request.Method, request.RequestUri.PathAndQuery);
                    response.StatusCode = 401;
                    response.AddHeader("WWW-Authenticate", AgentHmacAuthentication.Scheme);
                    return;
                }

                response.AddHeader("x-agent-name", agent.DisplayName ?? agent.Name);
                response.AddHeader("x-agent-instance", instance);
                if (activated)
                {
                    var answer = new HttpResponseMessage();
                    AgentAuthenticationResponseHeaders.SetHeaders(answer, Convert.FromBase64String(agent.HmacKey));
                    response.AddHeader("WWW-Authenticate", answer.Headers.WwwAuthenticate.ToString());
                }

                var query = System.Web.HttpUtility.ParseQueryString(request.RequestUri.Query);
                if (request.Method == HttpMethod.Post)
                {
                    store.Record(agent.Name, request.Content);
                    Console.WriteLine("Received a message from {0}", agent.Name);
                    response.StatusCode = 200;
                }
                else if (query["lastMessageId"] != null)
                {
                    await PollAsync(agent.Name, query["lastMessageId"], response, cancellationToken);
                }
                else
                {
                    response.StatusCode = 200;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Request failed: {0}", ex);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static async Task RelayAsync(HttpRequestMessage request, HttpListenerResponse response)
        {
            var body = request.Content == null ? "" : await request.Content.ReadAsStringAsync();
            Console.WriteLine("Poller call {0} {1} (host {2}, {3} bytes)", request.Method, request.RequestUri.PathAndQuery, request.Headers.Host, body.Length);
            var answer = System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(new { method = request.Method.Method, path = request.RequestUri.PathAndQuery, body }));
            response.StatusCode = 200;
            response.ContentType = "application/json";
            response.ContentLength64 = answer.Length;
            await response.OutputStream.WriteAsync(answer, 0, answer.Length);
        }

        private async Task PollAsync(string agentName, string lastMessageId, HttpListenerResponse response, CancellationToken cancellationToken)
        {
            if (long.TryParse(lastMessageId, out var acknowledged))
            {
                store.Acknowledge(agentName, acknowledged);
            }

            var deadline = DateTime.UtcNow + longPoll;
            IList<KeyValuePair<long, Ralnovex.Agent.Messaging.IMessageEnvelope>> waiting;
            while ((waiting = store.Read("outbox", agentName)).Count == 0 && DateTime.UtcNow < deadline && !cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(200);
            }

            if (waiting.Count == 0)
            {
                response.StatusCode = 204;
                return;
            }

            // Always a multipart batch: the agent reads each part from a buffer of its own.
            var content = new MultipartContent("mixed");
            foreach (var envelope in waiting)
            {
                content.Add(new MessageEnvelopeContent(envelope.Value));
            }

            var body = await content.ReadAsByteArrayAsync();
            response.StatusCode = 200;
            response.ContentType = content.Headers.ContentType.ToString();

            response.AddHeader("ETag", "\"" + waiting.Last().Key + "\"");
            response.ContentLength64 = body.Length;
            await response.OutputStream.WriteAsync(body, 0, body.Length);
            Console.WriteLine("Delivered {0} message(s) to {1}", waiting.Count, agentName);
        }

        /// <summary>
        /// The agent the request is signed for, or null. An activation code that this gateway
        /// issued also gets the agent's HMAC key (activated); later requests are signed with it.
        /// </summary>
        private AgentRecord Authenticate(HttpRequestMessage request, out bool activated)
        {
            activated = false;
            var authorization = request.Headers.Authorization;
            if (authorization == null || authorization.Scheme != AgentHmacAuthentication.Scheme
                || !HttpHeaderParameterParser.TryParseParameterString(authorization.Parameter, out var parameters))
            {
                return null;
            }

            AgentRecord agent;
            if (parameters.TryGetValue("activation", out var code))
            {
                if (!ActivationCode.TryParse(code, out var activationCode))
                {
                    return null;
                }

                agent = store.FindAgent(activationCode.AgentName.Name);
                if (agent == null || !string.Equals(agent.ActivationCode, activationCode.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                if (parameters.ContainsKey("hash") && !HashMatches(request, agent, parameters["hash"]))
                {
                    return null;
                }

                if (agent.HmacKey == null)
                {
                    agent.HmacKey = Convert.ToBase64String(new PasswordGenerator().CreateRandomBytes(32));
                    store.SaveAgent(agent);
                }

                activated = true;
                return agent;
            }

            if (parameters.TryGetValue("agent", out var name) && parameters.TryGetValue("hash", out var hash))
            {
                agent = store.FindAgent(name);
                return agent != null && HashMatches(request, agent, hash) ? agent : null;
            }

            return null;
        }

        private static bool HashMatches(HttpRequestMessage request, AgentRecord agent, string hash)
        {
            if (agent.HmacKey == null)
            {
                return false;
            }

            using (var hmac = new HMACSHA1(Convert.FromBase64String(agent.HmacKey)))
            {
                return AgentHmacAuthentication.ComputeHmacAsync(request, hmac).GetAwaiter().GetResult() == hash;
            }
        }

        /// <summary>
        /// The request as the agent built it, so that its HMAC can be computed the same way.
        /// </summary>
        private static HttpRequestMessage ToRequestMessage(HttpListenerRequest request)
        {
            var message = new HttpRequestMessage(new HttpMethod(request.HttpMethod), request.Url);
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            var content = new ByteArrayContent(body.ToArray());
            foreach (string name in request.Headers)
            {
                var value = request.Headers[name];
                if (!message.Headers.TryAddWithoutValidation(name, value))
                {
                    content.Headers.TryAddWithoutValidation(name, value);
                }
            }

            if (body.Length > 0 || request.Headers["Content-Type"] != null)
            {
                message.Content = content;
            }

            return message;
        }
    }
}

/*
 * Wraps an HttpClient aimed at the gateway message API, with redirects off, gzip and deflate
 * decompression on, and no default credentials. The public constructor places a
 * GatewayAuthenticationHandler, bound to the first address resolved for the loopback host, in
 * front of the HttpClientHandler; the internal constructor accepts any delegating handlers.
 * Callers pass relative request URIs, which resolve against the base address.
 */
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Common.Messaging.Http;
using Ralnovex.Agent.Messaging.Http;
using Ralnovex.Agent.Utils;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Gateway {
    internal sealed class GatewayHttpClient : IHttpClient {
        private readonly HttpClient httpClient;

        public HttpCompletionOption CompletionOption { get; set; }

        public TimeSpan Timeout {
            get => httpClient.Timeout;
            set { httpClient.Timeout = value; }
        }

        /// <summary>
        /// Dns.GetHostEntry runs synchronously at construction, and First() throws if the resolved
        /// address list is empty.
        /// </summary>
        public GatewayHttpClient(HttpSettings configSection, IGatewayHmacCredentials credentials) :
            this(configSection, credentials, new GatewayAuthenticationHandler(
                new AgentHmacAuthentication(), credentials,
                Dns.GetHostEntry(IPAddress.Loopback).AddressList.First())) {
        }

        /// <summary>
        /// Handlers run in the given order ahead of the HttpClientHandler; credentials is only
        /// null-checked here.
        /// </summary>
        internal GatewayHttpClient(HttpSettings configSection, ICredentials credentials, params DelegatingHandler[] handlers) {
            if (configSection == null) {
                throw new ArgumentNullException("configSection");
            }

            if (credentials == null) {
                throw new ArgumentNullException("credentials");
            }

            // Rejects a missing address or any scheme other than http or https before the client
            // is built.
            if (configSection.ServerAddress == null || !configSection.ServerAddress.IsSchemeHttpOrHttps()) {
                throw new ArgumentException("Server address for gateway not specified or invalid.", "configSection");
            }

            var httpHandler = new HttpClientHandler {
                AllowAutoRedirect = false,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                ClientCertificateOptions = ClientCertificateOption.Manual,
                MaxRequestContentBufferSize = int.MaxValue,
                UseDefaultCredentials = false
            };

            httpClient = HttpClientFactory.Create(httpHandler, handlers);
            // Standard relative URI resolution: if the server address path lacks a trailing slash,
            // its last segment is replaced by the API path.
            httpClient.BaseAddress = new Uri(configSection.ServerAddress, configSection.GatewayMessageApiPath);
            httpClient.Timeout = configSection.RequestTimeout;
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("RalnovexAgent/" + AssemblyInformation.FileVersion);
            // The default waits for the full response body before SendAsync completes.
            CompletionOption = HttpCompletionOption.ResponseContentRead;
        }

        public Task<HttpResponseMessage> SendAsync(HttpRequestMessage requestMessage,
            CancellationToken cancellationToken) {
            return SendAsync(requestMessage, CompletionOption, cancellationToken);
        }

        public Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage requestMessage,
            HttpCompletionOption completionOption,
            CancellationToken cancellationToken) {
            if (requestMessage == null) {
                throw new ArgumentNullException(nameof(requestMessage));
            }
            // Null or relative URIs pass; an absolute URI throws, so requests always resolve
            // against the base address.
            if (requestMessage.RequestUri != null && requestMessage.RequestUri.IsAbsoluteUri) {
                throw new ArgumentException("Request URI should not be set.", nameof(requestMessage));
            }
            return httpClient.SendAsync(requestMessage, completionOption, cancellationToken);
        }

        public void Dispose() {
            httpClient.Dispose();
        }
    }
}

/*
 * Puts HttpClient behind an interface. The factory builds a real client over a message handler and
 * wraps it in a private adapter that forwards each member to the same member of the client. Code
 * written against IHttpClient can then be given a substitute in tests.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Common.Adapters.Net.Http
{
    /// <summary>
    /// The HttpClient calls the API clients make, so that tests can answer them.
    /// </summary>
    public interface IHttpClient : IDisposable
    {
        /// <summary>
        /// Relative request URIs passed to the Get, Post and Delete methods are resolved against
        /// this address.
        /// </summary>
        Uri BaseAddress { get; set; }

        /// <summary>
        /// Headers added here go with every request the client sends.
        /// </summary>
        HttpRequestHeaders DefaultRequestHeaders { get; }

        Task<HttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken);

        Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken);

        Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent content, CancellationToken cancellationToken);

        Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken);

        Task<HttpResponseMessage> DeleteAsync(Uri requestUri, CancellationToken cancellationToken);
    }

    public interface IHttpClientFactory
    {
        /// <summary>
        /// A client over the handler, which it disposes with itself.
        /// </summary>
        IHttpClient Create(HttpMessageHandler handler);
    }

    /// <summary>
    /// Left out of coverage because the adapter only forwards calls and has no logic of its own.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class HttpClientFactory : IHttpClientFactory
    {
        /// <summary>
        /// Passing true means that disposing the returned client also disposes the handler. The
        /// handler cannot be used again after that.
        /// </summary>
        public IHttpClient Create(HttpMessageHandler handler) => new HttpClientAdapter(new HttpClient(handler, true));

        /// <summary>
        /// A thin wrapper: it adds no state or behaviour of its own beyond the client it holds.
        /// </summary>
        private sealed class HttpClientAdapter : IHttpClient
        {
            private readonly HttpClient client;

            public HttpClientAdapter(HttpClient client)
            {
                this.client = client;
            }

            public Uri BaseAddress
            {
                get => client.BaseAddress;
                set => client.BaseAddress = value;
            }

            public HttpRequestHeaders DefaultRequestHeaders => client.DefaultRequestHeaders;

            public Task<HttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken) => client.GetAsync(requestUri, cancellationToken);

            public Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken) => client.GetAsync(requestUri, cancellationToken);

            public Task<HttpResponseMessage> PostAsync(Uri requestUri, HttpContent content, CancellationToken cancellationToken) => client.PostAsync(requestUri, content, cancellationToken);

            public Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken cancellationToken) => client.PostAsync(requestUri, content, cancellationToken);

            public Task<HttpResponseMessage> DeleteAsync(Uri requestUri, CancellationToken cancellationToken) => client.DeleteAsync(requestUri, cancellationToken);

            /// <summary>
            /// Disposes the wrapped client and, through it, the handler that was passed to Create.
            /// </summary>
            public void Dispose() => client.Dispose();
        }
    }
}

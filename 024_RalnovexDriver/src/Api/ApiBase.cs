/*
 * A base for API clients. Derived classes call GetAsync or PostAsync, and both pass a
 * request-building function to a single SendAsync. SendAsync runs the policy, turns a failed
 * status into an exception and deserializes a successful body.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Polly;
using Ralnovex.Driver.Serialization;

namespace Ralnovex.Driver.Api
{
    /// <summary>
    /// Calls a JSON API through a policy: each try sends a new request, with the headers
    /// AddRequestHeaders gives it; an answer that is not a success throws
    /// HttpStatusCodeException; a success is read with the serializer.
    /// </summary>
    public abstract class ApiBase
    {
        private readonly HttpClient client;
        private readonly ISerializer serializer;
        private readonly IAsyncPolicy<HttpResponseMessage> policy;

        protected ApiBase(HttpClient client, ISerializer serializer, IAsyncPolicy<HttpResponseMessage> policy, ILog log)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            this.policy = policy ?? throw new ArgumentNullException(nameof(policy));
            Log = log ?? throw new ArgumentNullException(nameof(log));
        }

        protected ILog Log { get; }

        /// <summary>
        /// The lambda builds a new request for each try, because an HttpRequestMessage cannot be
        /// sent twice.
        /// </summary>
        protected Task<T> GetAsync<T>(string uri, CancellationToken cancellationToken) =>
            SendAsync<T>(() => new HttpRequestMessage(HttpMethod.Get, uri), cancellationToken);

        /// <summary>
        /// A null body sends a POST with no content. Otherwise a new JsonContent is made on each
        /// try.
        /// </summary>
        protected Task<T> PostAsync<T>(string uri, CancellationToken cancellationToken, object body) =>
            SendAsync<T>(() => new HttpRequestMessage(HttpMethod.Post, uri) { Content = body == null ? null : new JsonContent(body) }, cancellationToken);

        /// <summary>
        /// Runs on every try, after the request is built and before it is sent.
        /// </summary>
        protected virtual void AddRequestHeaders(HttpRequestMessage request)
        {
        }

        private async Task<T> SendAsync<T>(Func<HttpRequestMessage> createRequest, CancellationToken cancellationToken)
        {
            // The policy receives the caller's token and hands its own token to each try. The
            // response is disposed once it has been read or the exception has been thrown.
            using (var response = await policy.ExecuteAsync(token =>
                   {
                       var request = createRequest();
                       AddRequestHeaders(request);
                       return client.SendAsync(request, token);
                   }, cancellationToken))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // The error body is read only so that it can be logged. A response with no
                    // content logs an empty body.
                    var body = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync();
                    Log.WarnFormat("{0} {1} answered {2}: {3}", response.RequestMessage?.Method, response.RequestMessage?.RequestUri, (int)response.StatusCode, body);
                    throw new HttpStatusCodeException(response.StatusCode, $"{response.RequestMessage?.RequestUri} answered {(int)response.StatusCode} {response.ReasonPhrase}");
                }

                // Awaited inside the using block so the response stays undisposed while the
                // serializer reads it.
                return await serializer.DeserializeAsync<T>(response);
            }
        }
    }
}

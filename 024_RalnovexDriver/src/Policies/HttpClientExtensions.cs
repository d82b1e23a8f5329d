using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Polly;

namespace Ralnovex.Driver.Policies
{
    /// <summary>
    /// Calls made through a policy; the context name keys the policy's log lines.
    /// </summary>
    public static class HttpClientExtensions
    {
        public static Task<HttpResponseMessage> GetAsync(this HttpClient client, Uri requestUri, IAsyncPolicy<HttpResponseMessage> policy, CancellationToken cancellationToken) =>
            client.GetAsync(requestUri, policy, null, null, cancellationToken);

        public static Task<HttpResponseMessage> GetAsync(this HttpClient client, Uri requestUri, IAsyncPolicy<HttpResponseMessage> policy, string contextName, ILog log, CancellationToken cancellationToken) =>
            policy.ExecuteAsync(
                (context, token) =>
                {
                    log?.DebugFormat("{0}: GET {1}", context.OperationKey, requestUri);
                    return client.GetAsync(requestUri, token);
                },
                new Context(contextName ?? requestUri.OriginalString), cancellationToken);

        /// <summary>
        /// The content is made again for each try, as a sent content cannot be sent again.
        /// </summary>
        public static Task<HttpResponseMessage> PostAsync(this HttpClient client, Uri requestUri, Func<HttpContent> content, IAsyncPolicy<HttpResponseMessage> policy, string contextName, ILog log, CancellationToken cancellationToken) =>
            policy.ExecuteAsync(
                (context, token) =>
                {
                    log?.DebugFormat("{0}: POST {1}", context.OperationKey, requestUri);
                    return client.PostAsync(requestUri, content(), token);
                },
                new Context(contextName ?? requestUri.OriginalString), cancellationToken);

        /// <summary>
        /// The body as text, or an empty string when there is none.
        /// </summary>
        public static async Task<string> ReadContentAsync(this HttpResponseMessage response) =>
            response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync();
    }
}

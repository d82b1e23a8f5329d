/*
 * Disposable HTTP sender mirroring HttpClient's SendAsync, with and without an explicit
 * HttpCompletionOption. It also carries a stored CompletionOption and a Timeout that callers can
 * set. Both send overloads take a CancellationToken.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Gateway {
    interface IHttpClient : IDisposable {
        Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage requestMessage,
            CancellationToken cancellationToken);

        Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage requestMessage,
            HttpCompletionOption completionOption,
            CancellationToken cancellationToken);

        HttpCompletionOption CompletionOption { get; set; }
        TimeSpan Timeout { get; set; }
    }
}

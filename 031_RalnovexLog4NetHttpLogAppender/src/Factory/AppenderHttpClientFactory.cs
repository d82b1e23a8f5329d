/*
 * Keeps one HttpClient set up with a base address, a per-request timeout, the API key header and
 * no-cache headers. A single lock keeps GetHttpClient, RegenerateHttpClient and Dispose from
 * interleaving. Regeneration cancels and disposes the current client before building its
 * replacement. After Dispose, the next GetHttpClient call builds a new client on demand.
 */
using System;
using System.Net.Http;

namespace Ralnovex.Log4Net.HttpLogAppender.Factory
{
    /// <summary>
    /// Creates an HttpClient for initial sending and resending of log messages.  On any exception
    /// a new client is created.  Also the client is recreated on configuration changes.
    /// </summary>
    public class AppenderHttpClientFactory : IAppenderHttpClientFactory
    {
        internal const string AuthApiHeaderKeyName = "X-API-KEY";
        private readonly Uri baseUri;
        private readonly string authKey;

        private TimeSpan httpRetryTimeout;
        private HttpClient httpClient = null;
        private readonly HttpMessageHandler clientHandler = null;
        private readonly object lockObject;
        public AppenderHttpClientFactory(string baseUrl, string key, TimeSpan httpRetry, HttpMessageHandler httpHandler = null)
        {
            if (string.IsNullOrWhiteSpace(baseUrl)) throw new ArgumentNullException(nameof(baseUrl));
            // A zero value is rejected here; it becomes HttpClient.Timeout, which does not accept
            // zero.
            if (httpRetry == TimeSpan.Zero) throw new ArgumentNullException(nameof(httpRetry));

            lockObject = new object();
            baseUri = GetCheckedUri(baseUrl);
            authKey = key;
            httpRetryTimeout = httpRetry;
            clientHandler = httpHandler;
            RegenerateHttpClient();
        }

        public void Dispose()
        {
            lock(lockObject)
            {
                CancelAllPendingRequestsAndDispose();
            }
        }

        public void RegenerateHttpClient()
        {
            lock(lockObject) 
            {
                CancelAllPendingRequestsAndDispose();
                httpClient = CreateConfigureNewHttpClient(clientHandler);
            }
        }

        public HttpClient GetHttpClient()
        {
            lock(lockObject)
            {
                if (httpClient == null)
                    httpClient = CreateConfigureNewHttpClient(clientHandler);
                return httpClient;
            }
        }

        private void CancelAllPendingRequestsAndDispose()
        {
            try
            {
                // Exceptions from cancelling or disposing are swallowed, and the field is set to
                // null either way, so a broken client never blocks creating the next one.
                if(httpClient!=null) httpClient.CancelPendingRequests();
                if(httpClient!=null) httpClient.Dispose();
            }
            catch(Exception) { }
            httpClient = null;
        }

        private HttpClient CreateConfigureNewHttpClient(HttpMessageHandler httpHandler)
        {
            // With an injected handler, disposeHandler is false, so disposing one client leaves
            // the handler usable by the clients created after it.
            HttpClient returnItem = httpHandler==null ? new HttpClient() : new HttpClient(httpHandler, false);
            returnItem.BaseAddress = baseUri;
            returnItem.Timeout = httpRetryTimeout;
            // URL Authorization header
            returnItem.DefaultRequestHeaders.Add(AuthApiHeaderKeyName, authKey);
            // Add cache-control and pragma to disable caching
            returnItem.DefaultRequestHeaders.Add("Cache-Control", "no-cache, no-store");
            returnItem.DefaultRequestHeaders.Add("Pragma", "no-cache");
            returnItem.DefaultRequestHeaders.Add("Vary", "*");
            return returnItem;
        }

        private Uri GetCheckedUri(string baseUrl)
        {
            string checkUrl = baseUrl;
            if (!checkUrl.EndsWith("/")) checkUrl += "/";
            return new Uri(checkUrl);
        }
    }
}

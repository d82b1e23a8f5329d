/*
 * Builds the HttpClient that FortinetApi posts to. Its base address is HTTPS on the given host
 * with the path /jsonrpc, redirects and gzip/deflate decompression are on, and connections per
 * server are capped at concurrency.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Ralnovex.Driver.Fortinet.Api {
    public static class HttpClientFactory {
        public static HttpClient Create(string hostname, int concurrency) {
            // With this overload the callback is null, so the handler applies the platform's
            // default certificate validation.
            return Create(hostname, concurrency, null);
        }

        public static HttpClient Create(
            string hostname, 
            int concurrency, 
            Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> certificateValidationCallback) {
            var client = new HttpClient(CreateMessageHandler()) {BaseAddress = new Uri($"https://{hostname}/jsonrpc")};
            return client;


            HttpClientHandler CreateMessageHandler() {
                var result = new HttpClientHandler() {
                    AllowAutoRedirect = true,
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                    MaxConnectionsPerServer = concurrency,
                    ServerCertificateCustomValidationCallback = certificateValidationCallback
                };

                return result;
            }
        }
    }
}

/*
 * Signs gateway requests with HMAC credentials as a step in the HTTP handler pipeline. Once the
 * pre-authenticated flag is set and a message ID has been received, a request is signed with the
 * cached key and the next message ID and sent once. Otherwise a bare probe is sent first, and only
 * a 401 carrying an HGA challenge leads to signing with the activation code and resending. Keys
 * and message IDs from response headers are stored back into the shared credentials and the
 * messageId field.
 */
using Ralnovex.Agent.Messaging.Http;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Gateway {
    internal sealed class GatewayAuthenticationHandler : DelegatingHandler {
        private readonly IAgentHmacAuthentication hmacAuthentication;
        private readonly IGatewayHmacCredentials credentials;
        private readonly IPAddress clientAddress;
        private bool hasPreAuthenticated;
        /// <summary>
        /// Null until a response carries authentication headers; the fast path increments it before
        /// signing, so a received 5 signs the next request with 6.
        /// </summary>
        private long? messageId;

        public GatewayAuthenticationHandler(IAgentHmacAuthentication hmacAuthentication, IGatewayHmacCredentials credentials, IPAddress clientAddress) {
            this.hmacAuthentication = hmacAuthentication ?? throw new ArgumentNullException(nameof(hmacAuthentication));
            this.credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
            this.clientAddress = clientAddress;

            hasPreAuthenticated = false;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) {
            // lazy attached users have no credentials, no pass the request through directly
            if (credentials.ActivationCode == null) {
                return await base.SendAsync(request, cancellationToken); ;
            }

            // Optimistically send the message using the cached credentials
            byte[] hmacKey = credentials.HMACKey;
            if (hmacKey != null && messageId.HasValue && hasPreAuthenticated) {
                messageId++;
                await hmacAuthentication.HashRequestAsync(request, credentials.ActivationCode.AgentName, clientAddress, messageId.Value, hmacKey);

                var response = await base.SendAsync(request, cancellationToken);
                // A 403 is parsed like a success, so it can still deliver a new key or message ID.
                if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.Forbidden) {
                    TrySetCredentials(response);
                } else if (IsAuthenticationRequired(response)) {
                    // A fresh HGA challenge clears the flag, so the next call probes again.
                    hasPreAuthenticated = false;
                }

                return response;
            } else {
                hasPreAuthenticated = false;
                // The probe copies only the URI, leaving the original request unsigned until the
                // server's answer decides.
                var response = await base.SendAsync(new HttpRequestMessage { RequestUri = request.RequestUri }, cancellationToken);

                // If authentication required, add HMAC details
                if (IsAuthenticationRequired(response)) {
                    await hmacAuthentication.HashRequestAsync(request, credentials.ActivationCode, clientAddress, hmacKey);
                    response = await base.SendAsync(request, cancellationToken);

                    if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.Forbidden) {
                        hasPreAuthenticated = true;
                        TrySetCredentials(response);
                    }

                    return response;
                } else if (response.IsSuccessStatusCode) {
                    hasPreAuthenticated = true;
                    // With no challenge and a success status, the original request is sent
                    // unsigned as a second round trip.
                    return await base.SendAsync(request, cancellationToken);
                } else {
                    return response;
                }
            }
        }

        private static bool IsAuthenticationRequired(HttpResponseMessage response) {
            if (response.StatusCode != HttpStatusCode.Unauthorized) {
                return false;
            }

            // Only a challenge whose scheme is exactly HGA counts; other 401 responses go back to
            // the caller unchanged.
            var headerValue = response.Headers.WwwAuthenticate
                .FirstOrDefault(a => a.Scheme == "HGA");
            return headerValue != null;
        }

        private void TrySetCredentials(HttpResponseMessage response) {
            if (hmacAuthentication.TryParseResponseAuthenticationHeaders(response, out var responseHeaders)) {
                // Update HMAC key
                if (responseHeaders.HMACKey != null) {
                    credentials.SetCredentials(responseHeaders.HMACKey);
                }

                // Set incoming next message ID
                messageId = responseHeaders.MessageId;
            }
        }
    }
}

/*
 * Signs outgoing agent requests under the HGA scheme. If the body has no Content-MD5, one is
 * computed. Then X-Forwarded-For is added, and also Message-Id for agents. A newline-joined string
 * is built from the URI, method, those headers, Content-Disposition and Date. Its HMAC goes in
 * base64 into the Authorization header with the agent or activation details. The hash reads these
 * headers back from the request, so they must all be set before ComputeHmacAsync runs, and any
 * later change to them changes the hash. The instance methods wrap the static ones and dispose the
 * HMACSHA1 they create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Ralnovex.Agent.Security;

namespace Ralnovex.Agent.Messaging.Http
{
    public sealed class AgentHmacAuthentication : IAgentHmacAuthentication
    {
        public const string Scheme = "HGA";

        public async Task HashRequestAsync(HttpRequestMessage request, AgentName agentName, IPAddress clientAddress, long messageId, byte[] hmacKey)
        {
            // A null key gives a null HMAC, which HashAsync rejects with ArgumentNullException;
            // the HMAC is disposed only after the awaited signing finishes.
            using (HMAC hmac = (hmacKey != null) ? new HMACSHA1(hmacKey) : null)
            {
                await HashAsync(request, agentName, clientAddress, messageId, hmac);
            }
        }

        public async Task HashRequestAsync(HttpRequestMessage request, ActivationCode activationCode, IPAddress clientAddress, byte[] hmacKey)
        {
            // Here a null key is allowed and produces an activation header without a hash.
            using (HMAC hmac = (hmacKey != null) ? new HMACSHA1(hmacKey) : null)
            {
                await HashAsync(request, activationCode, clientAddress, hmac);
            }
        }

        public static async Task HashAsync(HttpRequestMessage request, AgentName agentName, IPAddress clientAddress, long messageId, HMAC hmac)
        {
            if (request == null)
            {
                throw new ArgumentNullException(paramName: nameof(request));
            }

            if (agentName == null)
            {
                throw new ArgumentNullException(paramName: nameof(agentName));
            }

            if (hmac == null)
            {
                throw new ArgumentNullException(paramName: nameof(hmac));
            }

            // An existing Content-MD5 is kept unchanged; otherwise the body is buffered and hashed
            // so the MD5 can go into the signed text.
            if (request.Content != null && request.Content.Headers.ContentMD5 == null)
            {
                request.Content.Headers.ContentMD5 = await ComputeMd5Async(request.Content);
            }

            // These headers must be added before the HMAC is computed, because ComputeHmac reads
            // them back from the request; AddClientAddress throws on a null address.
            request.Headers.AddMessageId(messageId);
            request.Headers.AddClientAddress(clientAddress);

            string parameterHash = await ComputeHmacAsync(request, hmac);
            string parameter = HttpHeaderParameterParser.GetParameterString(
                new[] {
                    new KeyValuePair<string, string>("agent", agentName.Name),
                    new KeyValuePair<string, string>("hash", parameterHash)
                }
            );

            // The resulting header looks like HGA agent="name", hash="<base64>".
            request.Headers.Authorization = new AuthenticationHeaderValue(Scheme, parameter);
        }

        public static async Task HashAsync(HttpRequestMessage request, ActivationCode activationCode, IPAddress clientAddress, HMAC hmac)
        {
            if (request == null)
            {
                throw new ArgumentNullException(paramName: nameof(request));
            }

            if (activationCode == null)
            {
                throw new ArgumentNullException(paramName: nameof(activationCode));
            }

            if (request.Content != null && request.Content.Headers.ContentMD5 == null)
            {
                request.Content.Headers.ContentMD5 = await ComputeMd5Async(request.Content);
            }

            request.Headers.AddClientAddress(clientAddress);

            string parameter;
            // Without an HMAC, the request is identified by the activation password alone, with no
            // hash parameter.
            if (hmac == null)
            {
                parameter = HttpHeaderParameterParser.GetParameterString(
                    new[] { new KeyValuePair<string, string>("activation", activationCode.Password) }
                );
            }
            else
            {
                string parameterHash = await ComputeHmacAsync(request, hmac);
                parameter = HttpHeaderParameterParser.GetParameterString(
                    new[] {
                        new KeyValuePair<string, string>("activation", activationCode.Password),
                        new KeyValuePair<string, string>("hash", parameterHash)
                    }
                );
            }

            request.Headers.Authorization = new AuthenticationHeaderValue(Scheme, parameter);
        }

        public bool TryParseResponseAuthenticationHeaders(HttpResponseMessage response, out AgentAuthenticationResponseHeaders responseAuthenticationHeaders)
        {
            return AgentAuthenticationResponseHeaders.TryParse(response, out responseAuthenticationHeaders);
        }

        public static async Task<byte[]> ComputeMd5Async(HttpContent content)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Buffering lets the body be read once for hashing and again when the request is
                // sent; the position is reset before and after so neither read starts mid-stream.
                await content.LoadIntoBufferAsync();
                var stream = await content.ReadAsStreamAsync();
                stream.Position = 0;

                try
                {
                    return md5.ComputeHash(stream);
                }
                finally
                {
                    stream.Position = 0;
                }
            }
        }

        public static Task<string> ComputeHmacAsync(HttpRequestMessage request, HMAC hmac)
        {
            if (request == null)
            {
                throw new ArgumentNullException(paramName: nameof(request));
            }

            if (hmac == null)
            {
                throw new ArgumentNullException(paramName: nameof(hmac));
            }

            // The synchronous hashing runs on the thread pool, while the argument checks above
            // throw before any task starts.
            return Task.Run(() => ComputeHmac(request, hmac));
        }

        private static string ComputeHmac(HttpRequestMessage request, HMAC hmac)
        {
            string contentMd5 = null;
            string contentDisposition = null;

            if (request.Content != null)
            {
                byte[] hash = request.Content.Headers.ContentMD5;
                if (hash != null)
                {
                    contentMd5 = Convert.ToBase64String(hash);
                }

                var contentHeader = request.Content.Headers.ContentDisposition;
                if (contentHeader != null)
                {
                    contentDisposition = contentHeader.ToString();
                }
            }

            // Only the first value of each header is signed, e.g. the hexadecimal text that
            // AddMessageId wrote, not the number.
            request.Headers.TryGetValues(HttpRequestMessageHeaderExtensions.MessageIdHeaderName, out var messageIds);
            request.Headers.TryGetValues(HttpRequestMessageHeaderExtensions.XForwardedForHeaderName, out var xForwardedForValues);

            // Missing pieces are passed as null and left out of the signed text. Date is converted
            // to UTC in round-trip O format, so the same instant signs identically whatever its
            // offset.
            byte[] hmacComputation = ComputeHmac(
                request.RequestUri.AbsoluteUri,
                request.Method.Method,
                contentMd5,
                messageIds != null ? messageIds.FirstOrDefault() : null,
                contentDisposition,
                xForwardedForValues != null ? xForwardedForValues.FirstOrDefault() : null,
                request.Headers.Date != null ? request.Headers.Date.Value.ToUniversalTime().ToString("O") : null,
                hmac
            );

            return Convert.ToBase64String(hmacComputation);
        }

        private static byte[] ComputeHmac(string requestUri, string method, string contentMd5, string messageId, string contentDisposition, string xForwardedFor, string date, HMAC hmac)
        {
            // From the specification:
            // HmacHash(RequestUri + '\n' +
            // Method + '\n' +
            // ContentMd5 + '\n' +
            // MessageId + '\n' +
            // ContentDisposition + '\n' +
            // XForwardedFor + '\n' +
            // Date)
            using (var stream = new MemoryStream(capacity: 512))
            using (var writer = new StreamWriter(stream, Encoding.UTF7, bufferSize: 1, leaveOpen: true) { AutoFlush = true })
            {
                writer.Write(requestUri);
                writer.Write('\n');
                writer.Write(method);

                if (contentMd5 != null)
                {
                    writer.Write('\n');
                    writer.Write(contentMd5);
                }

                if (messageId != null)
                {
                    writer.Write('\n');
                    writer.Write(messageId);
                }

                if (contentDisposition != null)
                {
                    writer.Write('\n');
                    writer.Write(contentDisposition);
                }

                if (xForwardedFor != null)
                {
                    writer.Write('\n');

                    int indexOf = xForwardedFor.IndexOf(',');
                    writer.Write(indexOf > 0 ? xForwardedFor.Remove(indexOf) : xForwardedFor);
                }

                if (date != null)
                {
                    writer.Write('\n');
                    writer.Write(date);
                }

                // GetBuffer returns the whole backing array, so the stream length limits hashing
                // to the bytes written; the text is encoded as UTF-7, which any verifier must
                // reproduce byte for byte.
                return hmac.ComputeHash(stream.GetBuffer(), 0, (int)stream.Length);
            }
        }
    }
}

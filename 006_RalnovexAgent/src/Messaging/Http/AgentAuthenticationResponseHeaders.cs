/*
 * Reads and writes the HGA challenge in a response's WWW-Authenticate header, whose parameters
 * carry a message id and optionally a base64 HMAC key. TryParse returns false rather than throwing
 * for a missing challenge, unparsable parameters, a missing or non-numeric messageId, or a
 * malformed key; only a null response throws. The two SetHeaders overloads write the forms that
 * TryParse reads back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Ralnovex.Agent.Messaging.Http
{
    public sealed class AgentAuthenticationResponseHeaders
    {
        private readonly byte[] hmacKey;
        private readonly long messageId;

        private AgentAuthenticationResponseHeaders(byte[] hmacKey, long messageId)
        {
            this.messageId = messageId;
            this.hmacKey = hmacKey;
        }

        public byte[] HMACKey => hmacKey;

        public long MessageId => messageId;

        public static bool TryParse(HttpResponseMessage response, out AgentAuthenticationResponseHeaders responseAuthenticationHeaders)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            // The scheme match is case-sensitive, and only the first HGA challenge is used.
            var header = response.Headers.WwwAuthenticate.FirstOrDefault(h => h.Scheme == AgentHmacAuthentication.Scheme);
            if (header == null)
            {
                responseAuthenticationHeaders = null;
                return false;
            }

            if (!HttpHeaderParameterParser.TryParseParameterString(header.Parameter, out var parameters))
            {
                responseAuthenticationHeaders = null;
                return false;
            }

            if (!parameters.TryGetValue("messageId", out var stringValue))
            {
                responseAuthenticationHeaders = null;
                return false;
            }

            // messageId is plain decimal here, unlike the hexadecimal Message-Id request header.
            if (!long.TryParse(stringValue, out long messageId))
            {
                responseAuthenticationHeaders = null;
                return false;
            }

            // The key is optional: a challenge with only messageId parses successfully and leaves
            // HMACKey null.
            byte[] hmacKey = null;
            if (parameters.TryGetValue("key", out stringValue))
            {
                try
                {
                    // Base64 padding survives parsing because the parameter parser splits each
                    // pair at its first '=' only, so a value ending in == keeps its padding.
                    hmacKey = Convert.FromBase64String(stringValue);
                }
                catch (FormatException)
                {
                    responseAuthenticationHeaders = null;
                    return false;
                }
            }

            responseAuthenticationHeaders = new AgentAuthenticationResponseHeaders(hmacKey, messageId);
            return true;
        }

        public static void SetHeaders(HttpResponseMessage response, byte[] hmacKey)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            if (hmacKey == null)
            {
                throw new ArgumentNullException(paramName: nameof(hmacKey));
            }

            // Produces e.g. HGA key="<base64>", messageId="0"; this overload always sends a
            // messageId of 0 alongside the key.
            response.Headers.WwwAuthenticate.Add(
                new AuthenticationHeaderValue(
                    AgentHmacAuthentication.Scheme,
                    HttpHeaderParameterParser.GetParameterString(
                        new[] {
                            new KeyValuePair<string, string>("key", Convert.ToBase64String(hmacKey)),
                            new KeyValuePair<string, string>("messageId", 0.ToString("D",
                                CultureInfo.InvariantCulture)),
                        }
                    )
                )
            );
        }

        public static void SetHeaders(HttpResponseMessage response, long messageId)
        {
            if (response == null)
            {
                throw new ArgumentNullException(paramName: nameof(response));
            }

            // Writes only messageId, in invariant decimal, so 42 gives HGA messageId="42" and
            // parsing it reports a null key.
            response.Headers.WwwAuthenticate.Add(
                new AuthenticationHeaderValue(
                    AgentHmacAuthentication.Scheme,
                    HttpHeaderParameterParser.GetParameterString(
                        new[] { new KeyValuePair<string, string>("messageId", messageId.ToString("D",
                            CultureInfo.InvariantCulture)), }
                    )
                )
            );
        }
    }
}

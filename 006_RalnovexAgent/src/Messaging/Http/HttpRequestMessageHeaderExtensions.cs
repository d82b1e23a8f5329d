/*
 * Reads and writes the Message-Id and X-Forwarded-For request headers that HGA signing covers,
 * keeping each value's text format in one place.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;

namespace Ralnovex.Agent.Messaging.Http
{
    public static class HttpRequestMessageHeaderExtensions
    {
        public const string ContentMD5HeaderName = "Content-MD5";
        public const string XForwardedForHeaderName = "X-Forwarded-For";
        public const string MessageIdHeaderName = "Message-Id";
        public const string ContentDispositionHeaderName = "Content-Disposition";

        public static void AddMessageId(this HttpRequestHeaders requestHeaders, long messageId)
        {
            if (requestHeaders == null)
            {
                throw new ArgumentNullException(paramName: nameof(requestHeaders));
            }

            // Writes uppercase hexadecimal, e.g. 26 becomes 1A and -1 becomes FFFFFFFFFFFFFFFF;
            // GetMessageId parses both back to the same long.
            requestHeaders.Add(MessageIdHeaderName, messageId.ToString("X", CultureInfo.InvariantCulture));
        }

        public static long? GetMessageId(this HttpRequestHeaders requestHeaders)
        {
            if (requestHeaders == null)
            {
                throw new ArgumentNullException(paramName: nameof(requestHeaders));
            }

            long? result = null;
            // Only the first value counts, and a missing or non-hex header gives null rather than
            // throwing.
            if (requestHeaders.TryGetValues(MessageIdHeaderName, out var values) && long.TryParse(values.First(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long value))
            {
                result = value;
            }

            return result;
        }

        public static void AddClientAddress(this HttpRequestHeaders requestHeaders, IPAddress clientAddress)
        {
            if (requestHeaders == null)
            {
                throw new ArgumentNullException(paramName: nameof(requestHeaders));
            }

            if (clientAddress == null)
            {
                throw new ArgumentNullException(paramName: nameof(clientAddress));
            }

            // Add appends, so calling this on a request that already carries the header adds a
            // second value, and readers here use only the first.
            requestHeaders.Add(XForwardedForHeaderName, clientAddress.ToString());
        }

        public static IPAddress GetClientAddress(this HttpRequestHeaders requestHeaders)
        {
            if (requestHeaders == null)
            {
                throw new ArgumentNullException(paramName: nameof(requestHeaders));
            }

            IPAddress clientAddress = null;
            if (requestHeaders.TryGetValues(XForwardedForHeaderName, out var values))
            {
                string clientAddressText = values.First();

                int indexOf = clientAddressText.IndexOf(',');
                if (indexOf >= 0)
                {
                    clientAddressText = clientAddressText.Remove(indexOf);
                }

                // On failure TryParse sets the out value to null, so unparsable text returns null.
                IPAddress.TryParse(clientAddressText, out clientAddress);
            }

            return clientAddress;
        }
    }
}

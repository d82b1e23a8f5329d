/*
 * Turns HTTP request or response bodies into lists of message envelopes. Empty bodies give one
 * shared, already completed empty list. A multipart body yields one envelope per part. Any other
 * body is read as a single envelope. Every part is read with the same
 * MessageEnvelopeMediaTypeFormatter.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Ralnovex.Agent.Utils;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    public static class HttpContentExtensions
    {
        /// <summary>
        /// A single completed task reused for every empty result, so no allocation is needed per
        /// call.
        /// </summary>
        private static readonly Task<IReadOnlyList<IMessageEnvelope>> noMessages = Task.FromResult((IReadOnlyList<IMessageEnvelope>)Array<IMessageEnvelope>.Empty);
        /// <summary>
        /// Passed to every ReadAsAsync call, so only this formatter is tried when a body is
        /// deserialised.
        /// </summary>
        private static readonly MediaTypeFormatter[] formatters = { new MessageEnvelopeMediaTypeFormatter() };

        public static Task<IReadOnlyList<IMessageEnvelope>> ReadContentAsMessageEnvelopesAsync(this HttpResponseMessage response)
        {
            if (response is null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // A 204 response, missing content, or a declared length of zero all count as no
            // messages; a missing Content-Length is null, not zero, and still goes on to be read.
            if (response.StatusCode == HttpStatusCode.NoContent || response.Content == null || response.Content.Headers.ContentLength == 0)
            {
                return noMessages;
            }

            return ReadAsMessageEnvelopesAsync(response.Content);
        }

        public static Task<IReadOnlyList<IMessageEnvelope>> ReadContentAsMessageEnvelopesAsync(this HttpRequestMessage request)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Requests are judged by their content type rather than by length, so a body without a
            // Content-Type header is treated as empty.
            if (request.Content == null || request.Content.Headers.ContentType == null)
            {
                return noMessages;
            }
            
            return ReadAsMessageEnvelopesAsync(request.Content);
        }
        
        public static Task<IReadOnlyList<IMessageEnvelope>> ReadAsMessageEnvelopesAsync(this HttpContent httpContent)
        {
            if (httpContent == null)
            {
                throw new ArgumentNullException(nameof(httpContent));
            }

            // IsMimeMultipartContent checks the Content-Type header, so the choice of path is made
            // before the body is read.
            return httpContent.IsMimeMultipartContent()
                       ? ReadAsMultipartMessageEnvelopesAsync(httpContent)
                       : ReadAsSingleMessageEnvelopeAsync(httpContent);
        }

        private static async Task<IReadOnlyList<IMessageEnvelope>> ReadAsMultipartMessageEnvelopesAsync(HttpContent content)
        {
            // The whole multipart body is buffered into its parts before any envelope is
            // deserialised.
            var multipartStreamProvider = await content.ReadAsMultipartAsync();
            var contents = multipartStreamProvider.Contents;
            var messageEnvelopes = new List<IMessageEnvelope>(contents.Count);

            foreach (var multipartContent in contents)
            {
                // The parts are read one after another, so the list keeps the order of the parts
                // in the body.
                var messageEnvelope = await multipartContent.ReadAsAsync<MessageEnvelope>(formatters);
                messageEnvelopes.Add(messageEnvelope);
            }

            return messageEnvelopes;
        }

        private static async Task<IReadOnlyList<IMessageEnvelope>> ReadAsSingleMessageEnvelopeAsync(HttpContent content)
        {
            var messageEnvelope = await content.ReadAsAsync<MessageEnvelope>(formatters);
            return new[] { messageEnvelope };
        }
    }
}

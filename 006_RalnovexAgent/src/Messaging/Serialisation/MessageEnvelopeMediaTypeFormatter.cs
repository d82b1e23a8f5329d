/*
 * Maps message envelopes to and from HTTP content: the envelope body travels as the HTTP body, and
 * its header fields travel as parameters of a Content-Disposition "attachment" header. When
 * writing, a formatter built around one envelope sets that header in SetDefaultContentHeaders via
 * CreateHeader, then copies the envelope's content stream out in WriteToStreamAsync. When reading,
 * ReadFromStreamAsync hands matching content to DeserialiseAsync. That method buffers the body,
 * rebuilds a MessageHeader with TryDeserialiseHeader and wraps both in a new MessageEnvelope.
 * Header parsing gathers every problem into one AggregateException instead of stopping at the
 * first.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    /// <summary>
    /// Content is only taken over when its type is one of the supported media types, which the
    /// constructors register.
    /// </summary>
    public sealed class MessageEnvelopeMediaTypeFormatter : MediaTypeFormatter
    {
        /// <summary>
        /// Media type for message envelopes.
        /// </summary>
        public const string MessageEnvelopeMediaType = "application/vnd.belvolio.ralnovex.agent.messageenvelope";
        /// <summary>
        /// Header name for message destinations within content disposition.
        /// </summary>
        internal const string DestinationHeaderName = "to";
        /// <summary>
        /// Header name for message sources within content disposition.
        /// </summary>
        internal const string SourceHeaderName = "from";
        /// <summary>
        /// Header name for correlation identifier within content disposition.
        /// </summary>
        internal const string CorrelationIdentifierHeaderName = "cid";
        /// <summary>
        /// Header name for a time to live duration within content disposition.
        /// </summary>
        internal const string TimeToLiveHeaderName = "ttl";
        /// <summary>
        /// Header name for the nested content media type within content disposition.
        /// </summary>
        internal const string ContentMediaType = "type";

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The single envelope this instance writes; it stays null for instances used only for
        /// reading.
        /// </summary>
        private readonly IMessageEnvelope messageEnvelope;

        /// <summary>
        /// Registers the envelope media type so content negotiation and the read check in
        /// ReadFromStreamAsync can match it.
        /// </summary>
        internal MessageEnvelopeMediaTypeFormatter()
        {
            SupportedMediaTypes.Add(new MediaTypeWithQualityHeaderValue(MessageEnvelopeMediaType));
        }

        /// <summary>
        /// Builds a formatter for writing the given envelope; a null envelope is rejected at once.
        /// </summary>
        internal MessageEnvelopeMediaTypeFormatter(
            IMessageEnvelope messageEnvelope)
            : this()
        {
            this.messageEnvelope = messageEnvelope ?? throw new ArgumentNullException(nameof(messageEnvelope));
        }

        /// <inheritdoc/>
        public override Boolean CanReadType(Type type)
        {
            // Any type assignable to IMessageEnvelope qualifies, so concrete envelope classes are
            // accepted as well as the interface.
            return typeof(IMessageEnvelope).IsAssignableFrom(type);
        }

        /// <inheritdoc/>
        public override Boolean CanWriteType(Type type)
        {
            return typeof(IMessageEnvelope).IsAssignableFrom(type);
        }

        /// <inheritdoc/>
        public override void SetDefaultContentHeaders(
            Type type,
            HttpContentHeaders headers,
            MediaTypeHeaderValue mediaType)
        {
            base.SetDefaultContentHeaders(type, headers, mediaType);

            // Only a formatter that holds an envelope can describe it; a read-only formatter keeps
            // just the base defaults.
            if (messageEnvelope != default(IMessageEnvelope))
            {
                headers.ContentDisposition = CreateHeader(messageEnvelope.Header);
            }
        }

        /// <inheritdoc/>
        public override Task WriteToStreamAsync(
            Type type,
            Object value,
            Stream writeStream,
            HttpContent content,
            TransportContext transportContext)
        {
            // The check is by reference, so only the envelope passed to the constructor is
            // streamed here; any other value goes to the base implementation.
            if (CanWriteType(type) && value == messageEnvelope)
            {
                // Rewinding makes repeated writes of the same envelope send the full body, but it
                // requires a seekable content stream.
                messageEnvelope.ContentStream.Position = 0;
                return messageEnvelope.ContentStream.CopyToAsync(writeStream);
            }

            return base.WriteToStreamAsync(type, value, writeStream, content, transportContext);
        }

        /// <inheritdoc/>
        public override Task<Object> ReadFromStreamAsync(
            Type type,
            Stream readStream,
            HttpContent content,
            IFormatterLogger formatterLogger)
        {
            // Both the requested type and the content's declared media type must match; otherwise
            // the base implementation handles the read.
            if (CanReadType(type) && SupportedMediaTypes.Contains(content.Headers.ContentType))
            {
                return DeserialiseAsync(readStream, content);
            }

            return base.ReadFromStreamAsync(type, readStream, content, formatterLogger);
        }

        private async Task<Object> DeserialiseAsync(Stream readStream, HttpContent content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            // Stays null when the capacity is zero, so an empty body yields an envelope with no
            // content stream; it is disposed if anything later fails.
            MemoryStream buffer = null;
            try
            {
                // Take a local copy of the content contents for better control over transfer - doesn't block calling thread.

                var capacity = GetCapacityFromHeadersOrDefault(content);
                // GetCapacityFromHeadersOrDefault returns 4096 when no length is declared, so only
                // an explicit size or length of zero skips buffering.
                if (capacity > 0)
                {
                    buffer = new MemoryStream();
                    // The source is rewound before the copy and again afterwards in the finally
                    // block, so it must be seekable and is left at its start for other readers.
                    readStream.Position = 0;
                    try
                    {
                        await readStream.CopyToAsync(buffer);
                    }
                    finally
                    {
                        readStream.Position = 0;
                    }

                    buffer.Position = 0;
                }

                // Header parsing runs after the body is buffered, so a bad header still costs the
                // full copy before failing.
                var header = TryDeserialiseHeader(content, out AggregateException parsingExceptions);
                if (parsingExceptions != null)
                {
                    log.Error("Error parsing content disposition to message envelope header: " + header?.ToString(), parsingExceptions);

                    // The log line and the thrown exception both carry every collected parsing
                    // error, not just the first.
                    throw parsingExceptions;
                }

                // The envelope takes over the buffer, which is why it is only disposed on the
                // failure path.
                var messageEnvelope = new MessageEnvelope(header, buffer);
                return messageEnvelope;
            }
            catch (Exception e)
            {
                // Every failure, including header errors and stream errors, is wrapped in one
                // SerializationException whose inner exception holds the cause.
                buffer?.Dispose();

                throw new SerializationException("Could not deserialise HTTP content to message envelope.", e);
            }
        }

        /// <summary>
        /// The disposition size is preferred over Content-Length, and a value outside
        /// 0..Int32.MaxValue is logged and skipped. For example, a size of -1 with a Content-Length
        /// of 200 gives 200, and no usable value at all gives 4096.
        /// </summary>
        private static Int32 GetCapacityFromHeadersOrDefault(HttpContent content)
        {
            if (content.Headers.ContentDisposition?.Size != default(Int64?))
            {
                if (content.Headers.ContentDisposition.Size >= 0 &&
                    content.Headers.ContentDisposition.Size <= Int32.MaxValue)
                {
                    return (Int32)content.Headers.ContentDisposition.Size.Value;
                }

                log.WarnFormat("HTTP content disposition size out of range.");
            }

            if (content.Headers.ContentLength != default(Int64?))
            {
                if (content.Headers.ContentLength >= 0 &&
                    content.Headers.ContentLength <= Int32.MaxValue)
                {
                    return (Int32)content.Headers.ContentLength.Value;
                }

                log.WarnFormat("HTTP content length out of range.");
            }

            return 4096;
        }

        private static ContentDispositionHeaderValue CreateHeader(MessageHeader messageHeader)
        {
            if (messageHeader == default(MessageHeader))
            {
                throw new ArgumentNullException(nameof(messageHeader));
            }

            // Text values are escaped with Uri.EscapeDataString so characters that are not allowed
            // in header parameters survive; TryDeserialiseHeader reverses this with
            // UnescapeDataString. A missing value becomes a parameter without a value.
            var output = new ContentDispositionHeaderValue("attachment")
            {
                Parameters =
                {
                    new NameValueHeaderValue(CorrelationIdentifierHeaderName, messageHeader.CorrelationIdentifier != default(String) ? Uri.EscapeDataString(messageHeader.CorrelationIdentifier) : default(String)),
                    new NameValueHeaderValue(SourceHeaderName, messageHeader.Source != default(AgentUri) ? Uri.EscapeDataString(messageHeader.Source.ToString()) : default(String)),
                    new NameValueHeaderValue(DestinationHeaderName, messageHeader.Destination != default(AgentUri) ? Uri.EscapeDataString(messageHeader.Destination.ToString()) : default(String))
                }
            };

            // The time to live is sent in whole seconds with invariant digits, and the fraction is
            // dropped by the cast: 90.7 seconds is sent as "90".
            output.Parameters.Add(new NameValueHeaderValue(TimeToLiveHeaderName, ((Int64?)messageHeader.TimeToLive?.TotalSeconds)?.ToString(CultureInfo.InvariantCulture)));
            output.Size = messageHeader.ContentLength;
            output.CreationDate = messageHeader.CreationDate;
            // The envelope identifier travels in the disposition's name field rather than in a
            // custom parameter.
            output.Name = messageHeader.Identifier != default(String) ? Uri.EscapeDataString(messageHeader.Identifier) : default(String);

            var diposition = output;
            if (messageHeader.MediaType != default(MediaTypeHeaderValue))
            {
                // The media type is quoted because its text can contain characters such as "/" and
                // ";"; the reader trims the quotes again before parsing.
                diposition.Parameters.Add(new NameValueHeaderValue(ContentMediaType, @"""" + messageHeader.MediaType?.ToString() + @""""));
            }

            return diposition;
        }

        /// <summary>
        /// Returns whatever fields could be read, even when errors were recorded, and sets
        /// parsingExceptions only when at least one error occurred.
        /// </summary>
        private static MessageHeader TryDeserialiseHeader(HttpContent content, out AggregateException parsingExceptions)
        {
            var header = new MessageHeader();
            List<Exception> parsingList = default(List<Exception>);
            var disposition = content.Headers.ContentDisposition;
            // Without a disposition header nothing can be recovered, so the header stays empty and
            // one error is recorded.
            if (disposition == default(ContentDispositionHeaderValue))
            {
                AddException(ref parsingList, new ArgumentException("Missing content disposition on HTTP header.", nameof(content)));
            }
            else
            {
                if (disposition.CreationDate != default(DateTimeOffset?))
                {
                    header.CreationDate = disposition.CreationDate;
                }

                if (disposition.Name != default(String))
                {
                    header.Identifier = Uri.UnescapeDataString(disposition.Name);
                }

                // A size outside 0..Int32.MaxValue is recorded as an error, not clamped, and
                // ContentLength is left unset.
                if (disposition.Size != default(Int64?))
                {
                    if (disposition.Size >= 0 && disposition.Size <= Int32.MaxValue)
                    {
                        header.ContentLength = (Int32?)disposition.Size.Value;
                    }
                    else
                    {
                        AddException(ref parsingList, new FormatException("Original content size out of range: " + disposition.Size));
                    }
                }

                Dictionary<String, NameValueHeaderValue> keyValues = default(Dictionary<String, NameValueHeaderValue>);
                try
                {
                    // ToDictionary throws on a repeated name and on a null name, which derives
                    // from ArgumentException. Keys are compared case-sensitively, so "TO" does not
                    // match "to".
                    keyValues = disposition.Parameters.ToDictionary(parameter => parameter.Name);
                }
                catch (ArgumentException e)
                {
                    AddException(ref parsingList, new FormatException("Content disposition contains duplicate or null parameters: " + String.Join(",", disposition.Parameters), e));
                }

                if (keyValues != default(Dictionary<String, NameValueHeaderValue>))
                {
                    MediaTypeHeaderValue mediaType = default(MediaTypeHeaderValue);
                    Boolean validMediaType;
                    if (!keyValues.TryGetValue(ContentMediaType, out NameValueHeaderValue mediaValue) ||
                        String.IsNullOrWhiteSpace(mediaValue.Value))
                    {
                        // A missing or blank media type is acceptable only when the declared size
                        // is absent or zero; for example, a size of 12 with no type is an error.
                        validMediaType = disposition.Size.GetValueOrDefault() == 0;
                    }
                    else
                    {
                        // Quotes added by CreateHeader are stripped before parsing.
                        validMediaType = MediaTypeHeaderValue.TryParse(mediaValue.Value.Trim('"'), out mediaType);
                    }

                    if (validMediaType)
                    {
                        header.MediaType = mediaType;
                    }
                    else
                    {
                        AddException(ref parsingList, new FormatException("Content disposition has an invalid content media type: " + mediaValue?.Value));
                    }

                    // Parameters that are absent or have no value are skipped silently; only
                    // values that are present but unparsable are reported.
                    if (keyValues.TryGetValue(CorrelationIdentifierHeaderName, out NameValueHeaderValue correlationValue) &&
                        correlationValue.Value != default(String))
                    {
                        header.CorrelationIdentifier = Uri.UnescapeDataString(correlationValue.Value);
                    }

                    if (keyValues.TryGetValue(DestinationHeaderName, out NameValueHeaderValue destinationValue) &&
                        destinationValue.Value != default(String))
                    {
                        // The value is unescaped before parsing to undo the escaping applied in
                        // CreateHeader.
                        if (AgentUri.TryParse(Uri.UnescapeDataString(destinationValue.Value), out AgentUri destination))
                        {
                            header.Destination = destination;
                        }
                        else
                        {
                            AddException(ref parsingList, new FormatException("Content disposition has an invalid destination: " + destinationValue.Value));
                        }
                    }

                    if (keyValues.TryGetValue(SourceHeaderName, out NameValueHeaderValue sourceValue) &&
                        sourceValue.Value != default(String))
                    {
                        if (AgentUri.TryParse(Uri.UnescapeDataString(sourceValue.Value), out AgentUri source))
                        {
                            header.Source = source;
                        }
                        else
                        {
                            AddException(ref parsingList, new FormatException("Content disposition has an invalid source: " + sourceValue.Value));
                        }
                    }

                    if (keyValues.TryGetValue(TimeToLiveHeaderName, out NameValueHeaderValue ttlValue) &&
                        ttlValue.Value != default(String))
                    {
                        // Only whole, non-negative seconds within Int32 are accepted, so "1.5",
                        // "-3" or a value above Int32.MaxValue is recorded as an error.
                        if (Int32.TryParse(ttlValue.Value, out Int32 ttl) && ttl >= 0)
                        {
                            header.TimeToLive = TimeSpan.FromSeconds(ttl);
                        }
                        else
                        {
                            AddException(ref parsingList, new FormatException("Content disposition has an invalid time to live: " + ttlValue.Value));
                        }
                    }
                }
            }

            // The list only exists once an error has been added, so a null result means parsing
            // found no problems.
            parsingExceptions = parsingList != default(List<Exception>) ? new AggregateException(parsingList) : default(AggregateException);
            return header;
        }

        /// <summary>
        /// Creates the list on first use, which lets callers keep it null until an error actually
        /// occurs.
        /// </summary>
        private static void AddException(ref List<Exception> exceptions, Exception exception)
        {
            if (exceptions == default(List<Exception>))
            {
                exceptions = new List<Exception>();
            }

            exceptions.Add(exception);
        }
    }
}

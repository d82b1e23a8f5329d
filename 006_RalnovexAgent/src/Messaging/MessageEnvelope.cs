using System;
using System.IO;
using System.Messaging;

namespace Ralnovex.Agent.Messaging
{
    /// <summary>
    ///     Represents a message that has either been dispatched or received.
    /// </summary>
    public sealed class MessageEnvelope : IMessageEnvelope, IDisposable
    {
        /// <summary>
        /// Only set by the Message constructor; the envelope owns and disposes that message.
        /// </summary>
        private readonly IDisposable underlyingMessage;
        private MessageHeader header;
        private Stream contentStream;

        /// <summary>
        ///     Gets the message header.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        ///     The header is <see langword="null" />.
        /// </exception>
        public MessageHeader Header
        {
            // Throws rather than returning null, so readers never see a missing header; the
            // Message constructor leaves it unset.
            get
            {
                if (header == null)
                {
                    throw new InvalidOperationException("Header missing.");
                }

                return header;
            }
            internal set => header = value;
        }

        /// <summary>
        ///     Gets a stream containing the serialised method call.
        /// </summary>
        public Stream ContentStream
        {
            // A missing stream reads as Stream.Null, so callers get an empty stream rather than
            // null.
            get => contentStream ?? Stream.Null;
            internal set => contentStream = value;
        }

        /// <summary>
        ///     Initialises a new instance of the <see cref="MessageEnvelope" /> class.
        /// </summary>
        internal MessageEnvelope()
        {
        }

        /// <summary>
        ///     Initialises a new instance of the <see cref="MessageEnvelope" /> class.
        /// </summary>
        /// <param name="header">
        ///     The message header.
        /// </param>
        /// <param name="contentStream">
        ///     The message content stream.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="header" /> is <see langword="null" />.
        /// </exception>
        internal MessageEnvelope(MessageHeader header, Stream contentStream)
        {
            this.header = header ?? throw new ArgumentNullException(nameof(header));

            this.contentStream = contentStream ?? Stream.Null;
        }

        /// <summary>
        ///     Initialises a new instance of the <see cref="MessageEnvelope" /> class.
        /// </summary>
        /// <param name="message">
        ///     The message.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="message" /> is <see langword="null" />.
        /// </exception>
        internal MessageEnvelope(Message message)
        {
            underlyingMessage = message ?? throw new ArgumentNullException(nameof(message));
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Dispose releases the content stream and the underlying message; both may be null
            // depending on which constructor was used.
            contentStream?.Dispose();

            underlyingMessage?.Dispose();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Falls back to the type name when no header was set, so ToString never throws.
            return header?.ToString() ?? base.ToString();
        }
    }
}

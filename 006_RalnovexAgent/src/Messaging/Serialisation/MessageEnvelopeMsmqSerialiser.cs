/*
 * Converts message envelopes to and from MSMQ messages. The header is written by the protobuf
 * header serialiser into the MSMQ message's Extension bytes, the content stream becomes the body,
 * and the destination becomes the label. One shared instance serves all callers through Instance.
 * The formatter members write header and body to separate streams, Deserialise rebuilds an
 * envelope from those two streams, and MapMsmqMessage copies the header's time-to-live onto an
 * MSMQ message that already exists.
 */
using Ralnovex.Common.Messaging;
using System;
using System.IO;
using System.Messaging;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using IMessageFormatter = Ralnovex.Common.Messaging.IMessageFormatter;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    public sealed class MessageEnvelopeMsmqSerialiser : IMessageFormatter, IMsmqMessageMapper
    {
        private static readonly MessageEnvelopeMsmqSerialiser instance = new MessageEnvelopeMsmqSerialiser();
        private readonly MessageHeaderProtobufSerialiser headerSerialiser;

        public static MessageEnvelopeMsmqSerialiser Instance
        {
            get
            {
                return instance;
            }
        }

        private MessageEnvelopeMsmqSerialiser()
        {
            headerSerialiser = new MessageHeaderProtobufSerialiser();
        }

        /// <summary>
        /// Builds a complete MSMQ message in one call; the body is a rewound in-memory copy, so the
        /// returned message does not depend on the envelope's stream afterwards.
        /// </summary>
        public async Task<Message> SerialiseAsync(IMessageEnvelope messageEnvelope, CancellationToken cancellationToken)
        {
            if (messageEnvelope == default(IMessageEnvelope))
            {
                throw new ArgumentNullException(nameof(messageEnvelope));
            }

            String label = null;
            // A null destination leaves label null, and it becomes an empty label when the message
            // is built.
            if (messageEnvelope.Header.Destination != default(AgentUri))
            {
                label = messageEnvelope.Header.Destination.ToString();
                // A label of 250 characters or more is cut to its first 249; a 300-character
                // destination gives a 249-character label, while a 249-character one stays whole.
                if (label.Length >= 250)
                {
                    label = label.Remove(249);
                }
            }

            var serialised = new Message
            {
                BodyStream = await CopyContentsToMemoryStreamAsync(messageEnvelope.ContentStream, cancellationToken),
                Extension = SerialiseHeader(messageEnvelope.Header),
                Label = label ?? String.Empty
            };

            return serialised;
        }

        /// <summary>
        /// Requires a seekable stream no longer than Int32.MaxValue, because its length is cast to
        /// Int32 to size the buffer; the copy is rewound so MSMQ reads the body from its first
        /// byte.
        /// </summary>
        private static async Task<MemoryStream> CopyContentsToMemoryStreamAsync(Stream contentStream, CancellationToken cancellationToken)
        {
            if (contentStream == default(Stream))
            {
                throw new ArgumentNullException(nameof(contentStream));
            }

            if (!contentStream.CanSeek)
            {
                throw new ArgumentException("Cannot seek length of content stream.", nameof(contentStream));
            }

            if (contentStream.Length > Int32.MaxValue)
            {
                throw new ArgumentException("Length of content stream too long.", nameof(contentStream));
            }

            // Rewinding first makes the copy hold the whole content even if the stream was read
            // earlier.
            contentStream.Seek(0, SeekOrigin.Begin);

            var memoryStream = new MemoryStream((Int32)contentStream.Length);
            await contentStream.CopyToAsync(memoryStream, 4096, cancellationToken);

            memoryStream.Seek(0, SeekOrigin.Begin);

            return memoryStream;
        }

        /// <summary>
        /// ToArray returns only the bytes written, not the 4096-byte starting capacity.
        /// </summary>
        private Byte[] SerialiseHeader(MessageHeader header)
        {
            using (var stream = new MemoryStream(4096))
            {
                headerSerialiser.Serialise(header, typeof(MessageHeader), stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// These capability answers are fixed for every message: header and body are always
        /// present, the header is required and the body is not.
        /// </summary>
        public Boolean RequiresHeader<TMessage>(TMessage message)
        {
            return true;
        }

        public Boolean RequiresBody<TMessage>(TMessage message)
        {
            return false;
        }

        /// <summary>
        /// The test uses the static type TMessage, not the runtime type of the value, so a message
        /// typed as Object is refused.
        /// </summary>
        public Boolean CanSerialise<TMessage>(TMessage message)
        {
            return typeof(IMessageEnvelope).IsAssignableFrom(typeof(TMessage));
        }

        public Boolean HasBody<TMessage>(TMessage message)
        {
            return true;
        }

        public Boolean HasHeader<TMessage>(TMessage message)
        {
            return true;
        }

        /// <summary>
        /// Rewinds the envelope's content and copies all of it into bodyStream, blocking until the
        /// asynchronous copy completes.
        /// </summary>
        public void SerialiseBody<TMessage>(TMessage message, Stream bodyStream, CancellationToken cancellationToken)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (bodyStream == default(Stream))
            {
                throw new ArgumentNullException(nameof(bodyStream));
            }

            if (!CanSerialise(message))
            {
                throw new SerializationException("Cannot serialise messages of type : " + message.GetType());
            }

            var msg = (IMessageEnvelope)message;
            msg.ContentStream.Seek(0, SeekOrigin.Begin);
            msg.ContentStream.CopyToAsync(bodyStream, 4096, cancellationToken).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public void SerialiseHeader<TMessage>(TMessage message, Stream headerStream, CancellationToken cancellationToken)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (headerStream == default(Stream))
            {
                throw new ArgumentNullException(nameof(headerStream));
            }

            if (!CanSerialise(message))
            {
                throw new SerializationException("Cannot serialise messages of type : " + message.GetType());
            }

            var msg = (IMessageEnvelope)message;
            headerSerialiser.Serialise(msg.Header, typeof(MessageHeader), headerStream);
        }

        /// <summary>
        /// The header is read first from headerStream; a null body gives an envelope with empty
        /// content, and a non-seekable body starts from a 4096-byte buffer that grows as needed.
        /// </summary>
        public Object Deserialise(Stream bodyStream, Stream headerStream, CancellationToken cancellationToken)
        {
            if (headerStream == default(Stream))
            {
                throw new ArgumentNullException(nameof(headerStream));
            }

            var header = headerSerialiser.Deserialise<MessageHeader>(headerStream);
            MemoryStream content;
            if (bodyStream == default(Stream))
            {
                content = new MemoryStream();
            }
            else
            {
                content = new MemoryStream(bodyStream.CanSeek ? (Int32)bodyStream.Length : 4096);
                bodyStream.CopyToAsync(content, 4096, cancellationToken).ConfigureAwait(false).GetAwaiter().GetResult();
                // The rebuilt content is rewound so readers of the envelope start at its first
                // byte.
                content.Seek(0, SeekOrigin.Begin);
            }

            return new MessageEnvelope(header, content);
        }

        /// <summary>
        /// The message is cast to IMessageEnvelope without a CanSerialise test, so another type
        /// throws InvalidCastException at the cast.
        /// </summary>
        public void MapMsmqMessage<TMessage>(TMessage message, Message msmqMessage)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (msmqMessage == default(Message))
            {
                throw new ArgumentNullException(nameof(msmqMessage));
            }

            var msg = (IMessageEnvelope)message;
            // Only a header with a time-to-live sets TimeToBeReceived; otherwise the MSMQ message
            // keeps the value it already has.
            if (msg.Header.TimeToLive.HasValue)
            {
                msmqMessage.TimeToBeReceived = msg.Header.TimeToLive.Value;
            }
        }
    }
}

/*
 * Builds message envelopes by turning content into a content stream plus a header, and reads
 * content back out of them. Callers pass a raw stream, an object, or an object with an explicit
 * type. Non-stream content is serialised by a serialiser, which is either supplied by the caller
 * or looked up through the resolver. That serialiser's media type, plus a "type" parameter holding
 * the escaped type name, is written into the header. TryGetContentType and ReadContentAs read that
 * same parameter and the header's Source version to choose a type and a serialiser. Headers whose
 * source is older than Pre77MessageBinarySerialiser.Version77 always take the Pre77 paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using Ralnovex.Agent.Messaging.Serialisation;
using Ralnovex.Agent.Framework;

namespace Ralnovex.Agent.Messaging
{
    #pragma warning disable 1591
    public sealed class MessageEnvelopeFactory
    #pragma warning restore 1591
    {
        #pragma warning disable 1591
        /// <summary>
        /// Shared instance wired to a MessageEnvelopeSerialiserResolver; the public field can be
        /// reassigned by callers.
        /// </summary>
        public static MessageEnvelopeFactory Default = new MessageEnvelopeFactory(new MessageEnvelopeSerialiserResolver());
        #pragma warning restore 1591

        /// <summary>
        /// Used both when creating envelopes (lookup by content and type) and when reading them
        /// (lookup by header and requested type).
        /// </summary>
        private readonly IMessageEnvelopeSerialiserResolver resolver;

        internal MessageEnvelopeFactory(IMessageEnvelopeSerialiserResolver resolver)
        {
            this.resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
        }

        /// <summary>
        /// Media type parameter that carries the content's type name; CreateMediaType,
        /// CreateStreamMediaType and TryGetContentType must all agree on it.
        /// </summary>
        public const string TypeMediaTypeParameterName = "type";

        /// <summary>
        /// Chooses a serialiser from the header, rewinds the content stream and deserialises it as
        /// T; the stream must be seekable because its position is reset.
        /// </summary>
        public T ReadContentAs<T>(IMessageEnvelope message)
        {
            if (message is null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            IMessageSerialiser serialiser;

            // Legacy branch: an octet-stream body from a sender older than Version77 bypasses the
            // resolver and always uses the Pre77 binary serialiser.
            if (message.Header.Source != null && message.Header.Source.ModuleName.Version < Pre77MessageBinarySerialiser.Version77 && message.Header.MediaType.MediaType == "application/octet-stream")
            {
                serialiser = Pre77MessageBinarySerialiser.Default;
            }
            else if (!resolver.TryGetSerialiser(message.Header, typeof(T), out serialiser))
            {
                throw new SerializationException("Serialiser for content of type '" + typeof(T) + "' not found: " + message.Header);
            }

            // Rewinding lets the same envelope be read more than once, since an earlier read
            // leaves the position at the end.
            message.ContentStream.Position = 0;
            return serialiser.Deserialise<T>(message.ContentStream);
        }

        /// <summary>
        /// Wraps a caller's stream as-is, without copying it, under a fresh identifier and the
        /// current UTC time.
        /// </summary>
        public IMessageEnvelope CreateMessageEnvelope(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            var header = new MessageHeader()
            {
                CreationDate = DateTimeOffset.UtcNow,
                Identifier = Guid.NewGuid().ToString(),
            };

            // The whole stream counts as content, so it must start at position 0; otherwise
            // ContentLength would not match what a reader sees.
            if (!stream.CanSeek || stream.Position != 0)
            {
                throw new SerializationException("Content buffer not seek-able or not at start position.");
            }

            // ContentLength is an int, so a stream longer than int.MaxValue bytes is rejected
            // rather than truncated.
            if (stream.Length > int.MaxValue)
            {
                throw new SerializationException("Content buffer too large.");
            }

            header.ContentLength = (int)stream.Length;
            // The media type is always "application/octet-stream; type=Stream", whatever the
            // stream's actual subclass.
            header.MediaType = CreateStreamMediaType();

            return new MessageEnvelope(header, stream);
        }

        /// <summary>
        /// Uses the runtime type when content is non-null and falls back to T for null; a null
        /// content with T = Stream reaches the stream overload and throws ArgumentNullException.
        /// </summary>
        public IMessageEnvelope CreateMessageEnvelope<T>(T content)
        {
            var type = content != null ? content.GetType() : typeof(T);

            if (typeof(Stream).IsAssignableFrom(type))
            {
                return CreateMessageEnvelope((Stream)(object)content);
            }

            return CreateMessageEnvelope(content, type);
        }

        /// <summary>
        /// Null content is treated as typeof(object), and stream content is routed to the
        /// raw-stream path instead of being serialised.
        /// </summary>
        public IMessageEnvelope CreateMessageEnvelope(object content, IMessageSerialiser serialiser = null)
        {
            if (content == null)
            {
                return CreateMessageEnvelope(null, typeof(object));
            }

            if (typeof(Stream).IsAssignableFrom(content.GetType()))
            {
                return CreateMessageEnvelope((Stream)content);
            }

            return CreateMessageEnvelope(content, content.GetType(), serialiser);
        }

        /// <summary>
        /// The error names "type" because that is the value of TypeMediaTypeParameterName, not the
        /// parameter's own name.
        /// </summary>
        public IMessageEnvelope CreateMessageEnvelope(object content, Type type, IMessageSerialiser serialiser = null)
        {
            if (type == null)
            {
                throw new ArgumentNullException(TypeMediaTypeParameterName);
            }

            var header = new MessageHeader()
            {
                CreationDate = DateTimeOffset.UtcNow,
                Identifier = Guid.NewGuid().ToString(),
            };

            // An explicitly supplied serialiser skips the resolver entirely.
            if ((serialiser == null) && !resolver.TryGetSerialiser(content, type, out serialiser))
            {
                throw new SerializationException("Serialiser for content of type '" + type + "' not found.");
            }

            // Null content still gets a media type, so the type can be recovered later, but the
            // envelope has no stream and no ContentLength.
            if (content == null)
            {
                header.MediaType = CreateMediaType(serialiser, type);

                return new MessageEnvelope(header, null);
            }

            // The content is serialised into a 4096-byte initial buffer, then rewound so the
            // envelope's reader starts from the first byte.
            var contentBuffer = new MemoryStream(4096);
            serialiser.Serialise(content, type, contentBuffer);
            contentBuffer.Position = 0;

            header.ContentLength = (int)contentBuffer.Length;
            header.MediaType = CreateMediaType(serialiser, type);

            return new MessageEnvelope(header, contentBuffer);
        }

        private static MediaTypeHeaderValue CreateMediaType(IMessageSerialiser serialiser, Type type)
        {
            var mediaType = new MediaTypeHeaderValue(serialiser.MediaType);
            // The assembly-qualified name is preferred so that Type.GetType can load it on read.
            // For example, serialiser media type M and type Foo give "M; type=" followed by Foo's
            // escaped assembly-qualified name.
            mediaType.Parameters.Add(new NameValueHeaderValue(TypeMediaTypeParameterName, Uri.EscapeDataString(type.AssemblyQualifiedName ?? type.FullName)));

            return mediaType;
        }

        private static MediaTypeHeaderValue CreateStreamMediaType()
        {
            var mediaType = new MediaTypeHeaderValue("application/octet-stream");
            mediaType.Parameters.Add(new NameValueHeaderValue(TypeMediaTypeParameterName, Uri.EscapeDataString(nameof(Stream))));

            return mediaType;
        }

        /// <summary>
        /// Exact match only: a derived or interface type does not count as T.
        /// </summary>
        public bool HasContentType<T>(IMessageEnvelope envelope)
        {
            Type type;
            return TryGetContentType(envelope, out type) && (type == typeof(T));
        }

        /// <summary>
        /// Returns false when there is no media type, no type parameter, or the name does not
        /// resolve; a null envelope throws instead.
        /// </summary>
        public bool TryGetContentType(IMessageEnvelope envelope, out Type type)
        {
            if (envelope is null)
            {
                throw new ArgumentNullException(nameof(envelope));
            }

            if (envelope.Header.MediaType == null)
            {
                type = null;
                return false;
            }

            var typeParameter = envelope.Header
                                .MediaType
                                .Parameters
                                .FirstOrDefault(parameter => parameter.Name == TypeMediaTypeParameterName);

            if (typeParameter == null || typeParameter.Value == null)
            {
                type = null;
                return false;
            }

            // take this opportunity to decode the type to complete the serialization round-trip
            var typeName = Uri.UnescapeDataString(typeParameter.Value);

            // need to unescape first to test for backwards compatibility
            if (envelope.Header.Source != null && envelope.Header.Source.ModuleName != null && envelope.Header.Source.ModuleName.Version < Pre77MessageBinarySerialiser.Version77)
            {
                // Old senders used type names that need Pre77FrameworkSerializationBinder to map;
                // the false argument asks it not to throw.
                type = Pre77FrameworkSerializationBinder.GetTypeFromPre77Name(typeName, false);
            }
            else 
            {
                type = Type.GetType(typeName, false);
            }

            // Type.GetType with false returns null for an unknown name, so an unloadable type
            // yields false rather than an exception.
            return type != null;
        }
    }
}

/*
 * Chooses the serialiser for a message body. For outgoing content it checks the type's attributes
 * and falls back to the data-contract serialiser. For received messages it first looks up the
 * header's media type among the five known serialisers, then tries the attributes, then the
 * default. The serialiser objects are static and shared, while the media-type dictionary is built
 * for each resolver instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    public class MessageEnvelopeSerialiserResolver : IMessageEnvelopeSerialiserResolver
    {
        private static readonly MessageProtobufSerialiser ProtobufSerialiser = new MessageProtobufSerialiser();
        private static readonly MessageDataContractSerialiser DataContractSerialiser = new MessageDataContractSerialiser();
        private static readonly MessageDataContractJsonSerialiser DataContractJsonSerialiser = new MessageDataContractJsonSerialiser();
        private static readonly MessageBinarySerialiser BinarySerialiser = new MessageBinarySerialiser();
        private static readonly MessageJsonCompressedSerialiser JsonCompressedSerialiser = new MessageJsonCompressedSerialiser();
        private readonly Dictionary<String, IMessageSerialiser> knownSerialisersByMediaType;

        /// <summary>
        /// Derived resolvers can override this fallback, and both TryGetSerialiser overloads use it
        /// whenever nothing else matches.
        /// </summary>
        public virtual IMessageSerialiser DefaultSerialiser
        {
            get
            {
                return DataContractSerialiser;
            }
        }

        public MessageEnvelopeSerialiserResolver()
        {
            // Keys compare ordinally, so a media type differing only in letter case does not
            // match; two serialisers reporting the same media type would make this initialiser
            // throw.
            knownSerialisersByMediaType = new Dictionary<String, IMessageSerialiser>(StringComparer.Ordinal)
            {
                { ProtobufSerialiser.MediaType, ProtobufSerialiser },
                { DataContractSerialiser.MediaType, DataContractSerialiser },
                { BinarySerialiser.MediaType, BinarySerialiser },
                { DataContractJsonSerialiser.MediaType, DataContractJsonSerialiser },
                { JsonCompressedSerialiser.MediaType, JsonCompressedSerialiser }
            };
        }

        /// <summary>
        /// The content argument is not consulted; with the base default this returns true in every
        /// case, and only an override that yields null gives false.
        /// </summary>
        public Boolean TryGetSerialiser(Object content, Type type, out IMessageSerialiser serialiser)
        {
            if (type == default(Type))
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (!TryGetSerialiserByAttribute(type, out serialiser))
            {
                serialiser = DefaultSerialiser;
            }

            return serialiser != default(IMessageSerialiser);
        }

        public Boolean TryGetSerialiser(MessageHeader header, Type type, out IMessageSerialiser serialiser)
        {
            if (header == default(MessageHeader))
            {
                throw new ArgumentNullException(nameof(header));
            }

            if (type == default(Type))
            {
                throw new ArgumentNullException(nameof(type));
            }

            // The header's media type wins over the type's attributes, so content sent as gzip
            // JSON is read that way even when the type also carries DataContract.
            if (!TryGetSerialiserByMediaType(header, type, out serialiser) &&
                !TryGetSerialiserByAttribute(type, out serialiser))
            {
                serialiser = DefaultSerialiser;
            }

            return serialiser != default(IMessageSerialiser);
        }

        /// <summary>
        /// Reads only attributes declared directly on the type and compares exact attribute types.
        /// Precedence is JsonCompressed, then ProtoContract, then DataContract, then Serializable,
        /// so a type with both ProtoContract and DataContract gets protobuf.
        /// </summary>
        private static Boolean TryGetSerialiserByAttribute(Type type, out IMessageSerialiser serialiser)
        {
            var definitions = type.GetCustomAttributes(typeof(Attribute), false).Select(attribute => attribute.GetType()).ToArray();

            if (definitions.Contains(typeof(JsonCompressedAttribute)))
            {
                serialiser = JsonCompressedSerialiser;
                return true;
            }

            if (definitions.Contains(typeof(ProtoBuf.ProtoContractAttribute)))
            {
                serialiser = ProtobufSerialiser;
                return true;
            }

            if (definitions.Contains(typeof(DataContractAttribute)))
            {
                serialiser = DataContractSerialiser;
                return true;
            }

            if (definitions.Contains(typeof(SerializableAttribute)))
            {
                serialiser = BinarySerialiser;
                return true;
            }

            serialiser = default(IMessageSerialiser);
            return false;
        }

        private Boolean TryGetSerialiserByMediaType(MessageHeader header, Type type, out IMessageSerialiser serialiser)
        {
            // A header without a media type skips the lookup, and the binary serialiser is
            // accepted only when the target type itself carries Serializable; otherwise the caller
            // moves on to the attribute check.
            if (header.MediaType != default(System.Net.Http.Headers.MediaTypeHeaderValue) && knownSerialisersByMediaType != default(Dictionary<String, IMessageSerialiser>))
            {
                if (knownSerialisersByMediaType.TryGetValue(header.MediaType.MediaType, out serialiser) &&
                    (serialiser != BinarySerialiser || type.IsDefined(typeof(SerializableAttribute), false)))
                {
                    return true;
                }
            }

            serialiser = default(IMessageSerialiser);

            return false;
        }
    }
}

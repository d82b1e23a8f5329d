/*
 * Serialises message bodies with a protobuf runtime model created per instance, in which IPAddress
 * values are written through a surrogate type.
 */
using ProtoBuf.Meta;
using System;
using System.IO;
using System.Net;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    public class MessageProtobufSerialiser : IMessageSerialiser
    {
        private readonly RuntimeTypeModel serialiser;

        public String MediaType
        {
            get
            {
                return "application/vnd.google.protobuf";
            }
        }

        public MessageProtobufSerialiser()
        {
            serialiser = RuntimeTypeModel.Create();
            // The surrogate is added as a contract type so that the IPAddress mapping on the next
            // line can use it.
            serialiser.Add(typeof(IPAddressProtobufSurrogate), true);
            serialiser.Add(typeof(IPAddress), false).SetSurrogate(typeof(IPAddressProtobufSurrogate));
        }

        /// <summary>
        /// The type argument is ignored; the model works from the runtime type of content.
        /// </summary>
        public virtual void Serialise(Object content, Type type, Stream destination)
        {
            serialiser.Serialize(destination, content);
        }

        public virtual T Deserialise<T>(Stream source)
        {
            return (T)serialiser.Deserialize(source, default(Object), typeof(T));
        }
    }
}

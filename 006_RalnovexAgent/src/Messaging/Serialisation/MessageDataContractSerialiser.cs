/*
 * An IMessageSerialiser that writes and reads XML with DataContractSerializer, building the
 * serialiser for the requested type on every call.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    #pragma warning disable 1591
    public class MessageDataContractSerialiser : IMessageSerialiser
    #pragma warning restore 1591
    {
        public string MediaType => "application/xml";

        /// <summary>
        /// A virtual hook so subclasses can supply a configured serialiser; none is cached here.
        /// </summary>
        protected virtual DataContractSerializer CreateSerialiser(Type type)
        {
            return new DataContractSerializer(type);
        }

        public virtual void Serialise(object content, Type type, Stream destination)
        {
            var serializer = CreateSerialiser(type);
            serializer.WriteObject(destination, content);
        }

        public virtual T Deserialise<T>(Stream source)
        {
            var serializer = CreateSerialiser(typeof(T));
            // The result is cast to T, so a mismatched payload fails here.
            return (T)serializer.ReadObject(source);
        }
    }
}

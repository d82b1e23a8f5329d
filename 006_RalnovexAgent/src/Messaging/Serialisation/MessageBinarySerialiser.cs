/*
 * Converts message objects to and from a byte stream with BinaryFormatter, building a fresh
 * formatter per call whose type lookup goes through a shared binder; subclasses can override the
 * factory or either operation.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    #pragma warning disable 1591
    public class MessageBinarySerialiser : IMessageSerialiser
    #pragma warning restore 1591
    {
        public string MediaType => "application/octet-stream";

        protected virtual BinaryFormatter CreateSerialiser()
        {
            return new BinaryFormatter { Binder = Common.Messaging.MessageSerializationBinder.Default };
        }

        /// <summary>
        /// The type argument is ignored; the formatter writes content's runtime type.
        /// </summary>
        public virtual void Serialise(object content, Type type, Stream destination)
        {
            var serializer = CreateSerialiser();
            serializer.Serialize(destination, content);
        }

        public virtual T Deserialise<T>(Stream source)
        {
            var serializer = CreateSerialiser();
            // The cast throws InvalidCastException if the stream holds an object that isn't a T.
            return (T)serializer.Deserialize(source);
        }
    }
}

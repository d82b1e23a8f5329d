/*
 * An IMessageSerialiser that writes and reads JSON with DataContractJsonSerializer, building the
 * serialiser for the given type on each call.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using Ralnovex.Agent.Utils;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    #pragma warning disable 1591
    public class MessageDataContractJsonSerialiser : IMessageSerialiser
    #pragma warning restore 1591
    {
        public string MediaType => "application/json";

        /// <summary>
        /// A new serialiser is built per call, and subclasses can override this to configure it.
        /// </summary>
        protected virtual DataContractJsonSerializer CreateSerialiser(Type type)
        {
            return new DataContractJsonSerializer(type);
        }

        public virtual void Serialise(object content, Type type, Stream destination)
        {
            var serialiser = CreateSerialiser(type);
            serialiser.WriteObject(destination, content);
        }

        public virtual T Deserialise<T>(Stream source)
        {
            var serialiser = CreateSerialiser(typeof(T));
            // The cast throws if the stream holds something that is not a T.
            return (T)serialiser.ReadObject(source);
        }
    }
}

/*
 * Serialises message headers with one protobuf type model shared by every instance. The model
 * registers MessageHeader, maps MediaTypeHeaderValue, DateTimeOffset and AgentUri through
 * surrogate types, and is then compiled. The first call to either method triggers the build.
 */
using ProtoBuf.Meta;
using System;
using System.IO;
using System.Net.Http.Headers;
using System.Threading;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    public sealed class MessageHeaderProtobufSerialiser : IMessageSerialiser
    {
        /// <summary>
        /// ExecutionAndPublication makes concurrent first callers wait for a single build instead
        /// of compiling several models.
        /// </summary>
        private static readonly Lazy<TypeModel> serialiser = new Lazy<TypeModel>(() =>
        {
            var runtimeSerialiser = RuntimeTypeModel.Create();
            runtimeSerialiser.Add(typeof(MessageHeader), true);
            runtimeSerialiser.Add(typeof(MediaTypeHeaderValue), false).SetSurrogate(typeof(MediaTypeHeaderValueSurrogate));
            runtimeSerialiser.Add(typeof(DateTimeOffset), false).SetSurrogate(typeof(DateTimeOffsetSurrogate));
            runtimeSerialiser.Add(typeof(AgentUri), false).SetSurrogate(typeof(AgentUriSurrogate));

            return runtimeSerialiser.Compile();
        }, LazyThreadSafetyMode.ExecutionAndPublication);

        private static TypeModel CompiledSerialiser
        {
            get
            {
                return serialiser.Value;
            }
        }

        public String MediaType
        {
            get
            {
                return "application/vnd.google.protobuf";
            }
        }

        /// <summary>
        /// The type argument is ignored; the compiled model picks the contract from the runtime
        /// type of content.
        /// </summary>
        public void Serialise(Object content, Type type, Stream destination)
        {
            CompiledSerialiser.Serialize(destination, content);
        }

        public T Deserialise<T>(Stream source)
        {
            return (T)CompiledSerialiser.Deserialize(source, default(Object), typeof(T));
        }
    }
}

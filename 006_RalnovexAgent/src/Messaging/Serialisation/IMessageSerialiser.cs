/*
 * Serialiser contract that names its media type, writes content of a given type to a stream, and
 * reads a typed value back. KnownMimeMediaTypes lists the standard media type strings used for
 * these.
 */
using System;
using System.IO;

namespace Ralnovex.Agent.Messaging.Serialisation {
    public interface IMessageSerialiser {
        string MediaType { get; }
        void Serialise(object content, Type type, Stream destination);
        T Deserialise<T>(Stream source);
    }

    public static class KnownMimeMediaTypes {
        public const string PlainText = "text/plain";
        public const string Xml = "application/xml";
        public const string Binary = "application/octet-stream";
        public const string Protobuf = "application/vnd.google.protobuf";
        public const string Json = "application/json";
    }
}

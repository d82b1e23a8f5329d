/*
 * Writes content as UTF-8 JSON through gzip compression and reads it back the same way, using
 * Json.NET default settings.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    public class MessageJsonCompressedSerialiser : IMessageSerialiser
    {
        public String MediaType
        {
            get
            {
                return "application/gzip+json";
            }
        }

        public void Serialise(Object content, Type type, Stream destination)
        {
            // Both wrappers leave destination open for the caller. The nested disposal flushes the
            // writer into the gzip stream before that stream writes its final block. The type
            // argument is ignored.
            using (var gzipStream = new GZipStream(destination, CompressionMode.Compress, true))
            using (var stream = new StreamWriter(gzipStream, Encoding.UTF8, 1024, true))
            {
                var serialiser = JsonSerializer.CreateDefault();
                serialiser.Serialize(stream, content);
            }
        }

        public T Deserialise<T>(Stream source)
        {
            // Here the gzip stream is not left open, so disposing the readers also closes source.
            using (var gzipStream = new GZipStream(source, CompressionMode.Decompress))
            using (var stream = new StreamReader(gzipStream, Encoding.UTF8))
            using (var reader = new JsonTextReader(stream))
            {
                var serialiser = JsonSerializer.CreateDefault();
                return serialiser.Deserialize<T>(reader);
            }
        }
    }
}

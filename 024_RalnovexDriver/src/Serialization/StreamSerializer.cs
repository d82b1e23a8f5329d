/*
 * Deserializes an HTTP response body as JSON straight from the content stream. Without a
 * transformer, the reader feeds T directly. With a transformer, the body is first loaded as a
 * JContainer, the transformer changes it in place, and the result is converted to T. The elapsed
 * time is logged at debug level even when deserialization throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralnovex.Driver.Serialization
{
    public sealed class StreamSerializer : ISerializer
    {
        readonly ILog log;
        readonly JsonSerializer serializer;

        /// <summary>
        /// A logger is required; null throws ArgumentNullException.
        /// </summary>
        public StreamSerializer(ILog log)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            serializer = new JsonSerializer();
        }

        public async Task<T> DeserializeAsync<T>(HttpResponseMessage response, Action<JContainer> transformer = null)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            var stopwatch = Stopwatch.StartNew();
            try
            {
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var streamReader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(streamReader))
                {
                    if (transformer == null)
                        return serializer.Deserialize<T>(jsonReader);

                    // The transformer needs a mutable token tree, so this path loads the whole
                    // body before converting it.
                    var container = serializer.Deserialize<JContainer>(jsonReader);
                    // If the reader yields no container, the result is default(T) and the
                    // transformer is never called.
                    if (container == null)
                        return default(T);

                    transformer(container);
                    return container.ToObject<T>();
                }
            }
            finally
            {
                stopwatch.Stop();
                log.DebugFormat("Deserialization took: {0}", stopwatch.Elapsed);
            }
        }
    }
}

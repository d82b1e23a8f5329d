/*
 * Deserializes HTTP response bodies straight from the content stream with one reused
 * JsonSerializer and logs the time each call takes at debug level. With a transformer, the body is
 * first loaded as a JObject so the callback can edit it before it is converted to T.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Serialization
{
    /// <summary>
    ///     Provides serialization and de-serialization of JSON data from and to streams to avoid excess GC allocations.
    /// </summary>
    public sealed class StreamSerializer : ISerializer
    {
        private readonly ILog log;
        private readonly JsonSerializer serializer;

        public StreamSerializer(ILog log)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.serializer = new JsonSerializer();
        }

        public async Task<T> DeserializeAsync<T>(HttpResponseMessage response,
            Action<JObject> transformer = null)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                // Disposing the reader chain closes the response stream once deserialization ends.
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                using (StreamReader streamReader = new StreamReader(stream))
                using (JsonTextReader reader = new JsonTextReader(streamReader))
                {
                    // Without a transformer the body streams directly into T, with no intermediate
                    // JSON tree.
                    if (transformer == null)
                    {
                        return this.serializer.Deserialize<T>(reader);
                    }

                    JObject obj = this.serializer.Deserialize<JObject>(reader);
                    if (obj == null)
                    {
                        // A body that parses to null, such as a JSON null, skips the transformer
                        // and gives default(T).
                        return default(T);
                    }

                    transformer.Invoke(obj);
                    return obj.ToObject<T>();
                }
            }
            finally
            {
                // Runs on success and on exceptions, so failed reads are timed too.
                stopwatch.Stop();
                this.log.DebugFormat("Deserialization took: {0}", stopwatch.Elapsed);
            }
        }
    }
}

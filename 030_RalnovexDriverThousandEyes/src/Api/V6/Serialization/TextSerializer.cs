/*
 * Deserializes HTTP response bodies by reading each one into a string and parsing it as a JObject.
 * This lets an optional transformer edit the JSON before it is converted to T, and lets the raw
 * JSON be logged.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Serialization
{
    /// <summary>
    ///     Provides serialization and de-serialization of JSON data from and to strings.
    /// </summary>
    public sealed class TextSerializer : ISerializer
    {
        public ILog log;
        /// <summary>
        /// Controls both the JSON dump and the timing message; when it is false, nothing is logged.
        /// </summary>
        private readonly bool logJson;

        public TextSerializer(ILog log, bool logJson)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.logJson = logJson;
        }

        public async Task<T> DeserializeAsync<T>(HttpResponseMessage response,
            Action<JObject> transformer = null)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                string content = await response.Content.ReadAsStringAsync();
                // The body must be a JSON object at the top level, since it is always parsed as a
                // JObject.
                JObject obj = JsonConvert.DeserializeObject<JObject>(content);
                if (obj == null)
                {
                    if (logJson)
                    {
                        // With no parsed object, the raw text is logged instead.
                        log.Info("JSON:\n" + content);
                    }

                    return default(T);
                }

                if (logJson)
                {
                    this.log.InfoFormat("JSON:\n{0}", obj);
                }

                // The transformer is optional here, unlike the stream path, where its presence
                // decides how the body is parsed.
                transformer?.Invoke(obj);
                return obj.ToObject<T>();
            }
            finally
            {
                stopwatch.Stop();
                if (logJson)
                {
                    this.log.InfoFormat("Deserialization took: {0}", stopwatch.Elapsed);
                }
            }
        }
    }
}

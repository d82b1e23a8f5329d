/*
 * Deserializes an HTTP response body by reading it fully into a string and parsing it as a
 * JContainer. The optional transformer can change the container before it is converted to T. When
 * logJson is true, the raw text or the parsed JSON and the elapsed time are logged at info level;
 * otherwise nothing is logged.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralnovex.Driver.Serialization
{
    public sealed class TextSerializer : ISerializer
    {
        readonly ILog log;
        readonly bool logJson;

        /// <summary>
        /// log must not be null. logJson controls all body and timing output.
        /// </summary>
        public TextSerializer(ILog log, bool logJson)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.logJson = logJson;
        }

        public async Task<T> DeserializeAsync<T>(HttpResponseMessage response, Action<JContainer> transformer = null)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            // log everything!
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                // Reads the whole body into memory first, so the text is available for logging as
                // well as parsing.
                var text = await response.Content.ReadAsStringAsync();

                var container = JsonConvert.DeserializeObject<JContainer>(text);
                if (container == null)
                {
                    // With no container to format, the raw text is logged instead.
                    if (logJson)
                        log.Info("JSON:\n" + text);
                    return default(T);
                }

                // pretty format for debugging
                if (logJson)
                    log.InfoFormat("JSON:\n{0}", container);

                // allow deserialized objects to be updated
                transformer?.Invoke(container);

                // convert to real object
                return container.ToObject<T>();
            }
            finally
            {
                // Unlike StreamSerializer, timing is logged only when logJson is set, and at info
                // level rather than debug.
                stopwatch.Stop();
                if (logJson)
                    log.InfoFormat("Deserialization took: {0}", stopwatch.Elapsed);
            }
        }
    }
}

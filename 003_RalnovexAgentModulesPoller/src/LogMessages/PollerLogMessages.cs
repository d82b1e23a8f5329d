/*
 * JSON shape for the debug, info, warning and error message lists reported when polling, each
 * under a lower-camel-case key.
 */
using Newtonsoft.Json;

namespace Ralnovex.Agent.Modules.Poller.LogMessages {
    /// <summary>
    /// Provides details of log messages triggered when polling an agent.
    /// </summary>
    public sealed class PollerLogMessages {
        /// <summary>
        /// Starts every list as an empty array, so a property absent from the JSON stays empty
        /// rather than null. An explicit JSON null still sets it to null.
        /// </summary>
        [JsonConstructor]
        public PollerLogMessages() {
            DebugMessages = new string[] { };
            ErrorMessages = new string[] { };
            InfoMessages = new string[] { };
            WarnMessages = new string[] { };
        }

        [JsonProperty("debugMessages")]
        public string[] DebugMessages { get; set; }

        [JsonProperty("infoMessages")]
        public string[] InfoMessages { get; set; }

        [JsonProperty("warnMessages")]
        public string[] WarnMessages { get; set; }

        [JsonProperty("errorMessages")]
        public string[] ErrorMessages { get; set; }
    }
}

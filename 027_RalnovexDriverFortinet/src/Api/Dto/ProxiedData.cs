using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto {
    /// <summary>
    /// Base for per-target proxy results. Status is the outcome for that one target.
    /// </summary>
    public abstract class ProxiedData {
        [JsonProperty("status")]
        public ResponseStatus Status { get; set; }

        /// <summary>
        /// For the Health Check data: "device-name (serial)/VdomInterfaceNameString"
        /// </summary>
        [JsonProperty("target")]
        public string Target { get; set; }
    }
}

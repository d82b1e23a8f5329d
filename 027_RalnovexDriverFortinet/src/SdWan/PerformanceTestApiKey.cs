/*
 * Carries two strings, which Newtonsoft.Json reads and writes under the lowercase JSON keys
 * "profile" and "tunnel".
 */
namespace Ralnovex.Driver.Fortinet.SdWan
{
    using Newtonsoft.Json;

    internal class PerformanceTestApiKey
    {
        #region Properties (2) 
        [JsonProperty("profile")]
        public string Profile { get; set; }
        [JsonProperty("tunnel")]
        public string Tunnel { get; set; }
        #endregion Properties
    }
}

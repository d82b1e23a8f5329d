using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    /// <summary>
    /// An object containing an identifier
    /// </summary>
    public class IdentifiableObject
    {
        /// <summary>
        /// Identifier used as the base for networks, organizations and clients.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}

/*
 * Holds a login name and password written as JSON fields, plus a host name kept out of the JSON.
 */
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9
{
    public sealed class BasicCredential
    {
        [JsonIgnore]
        public string Hostname { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }
    }
}

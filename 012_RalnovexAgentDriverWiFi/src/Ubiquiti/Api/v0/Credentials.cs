using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0
{
    /// <summary>
    /// The <see cref="Credentials"/> class encapsulates the username and password for authenticating to the UniFi WiFi Controller.
    /// </summary>
    public sealed class Credentials
    {
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        [JsonProperty(propertyName: "password")]
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        [JsonProperty(propertyName: "username")]
        public string Username { get; set; }
    }
}

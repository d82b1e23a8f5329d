using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0
{
    /// <summary>
    /// Provides the Ubiquiti WiFi driver connection details.
    /// </summary>
    public sealed class ConnectionDetails
    {
        /// <summary>
        /// Gets or sets the hostname.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        [JsonProperty(propertyName: "address")]
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        [JsonProperty(propertyName: "port")]
        public ushort Port { get; set; }

        /// <summary>
        /// Ignore or allow TLS certificate for the https desitnation.
        /// </summary>
        [JsonProperty(propertyName: "ignoreCertificateErrors")]
        public bool IgnoreCertificateErrors { get; set; }

        /// <summary>
        /// The max number of concurrent requests that can be made for a Ubiquiti wifi controlelr
        /// </summary>
        [JsonProperty(propertyName: "maxConcurrentRequests")]
        public int MaxConcurrentRequests { get; set; }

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

        /// <summary>
        /// Gets or sets the name of the site.
        /// </summary>
        /// <value>
        /// The name of the site.
        /// </value>
        [JsonProperty(propertyName: "siteName")]
        public string SiteName { get; set; }
    }
}

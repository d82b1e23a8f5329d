namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0
{
    using Newtonsoft.Json;

    /// <summary>
    ///     Representation of connection detail for the Aruba Airwave controller.
    /// </summary>
    public sealed class ConnectionDetails
    {
        /// <summary>
        ///     Gets or sets the address (usually a FQDN or IP Address).
        /// </summary>
        /// <value></value>
        [JsonProperty("address")]
        public string Address { get; set; }

        /// <summary>
        ///     Gets or sets the port number.
        /// </summary>
        /// <value></value>
        [JsonProperty("port")]
        public ushort Port { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether certificate errors should be ignored.
        /// </summary>
        /// <value>
        ///   <c>true</c> if ignore certificate errors; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("ignoreCertificateErrors")]
        public bool IgnoreCertificateErrors { get; set; }

        /// <summary>
        ///     Gets or sets maximum number of concurrent HTTP requests. When not set, 25 is used.
        /// </summary>
        /// <value>
        ///     The maximum concurrent requests.
        /// </value>
        [JsonProperty("maxConcurrentRequests")]
        public int MaxConcurrentRequests { get; set; }

        /// <summary>
        ///     Gets or sets the password.
        /// </summary>
        /// <value></value>
        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        ///     Gets or sets the username for authenticated access.
        /// </summary>
        /// <value></value>
        [JsonProperty("username")]
        public string Username { get; set; }
    }
}

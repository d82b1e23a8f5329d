using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;

namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    /// <summary>
    /// Represents client that connects to the access point.
    /// </summary>
    [DebuggerDisplay("{Name} BytesReceived: {Traffic.Received} BytesSent: {Traffic.Sent}")]
    public class Client : IClient
    {
        #region Properties

        /// <summary>
        /// Gets or sets the connection time of the client.
        /// </summary>
        public TimeSpan? ConnectionTime { get; set; }
        /// <summary>
        /// Gets or sets the IP address of the client.
        /// </summary>
        public IPAddress IPAddress { get; set; }
        /// <summary>
        /// Gets or sets the MAC address of the client.
        /// </summary>
        public PhysicalAddress MacAddress { get; set; }
        /// <summary>
        /// Gets or sets the name that identifies the client.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the signal to noise ratio of the client.
        /// </summary>
        public float? SignalNoiseRatio { get; set; }
        /// <summary>
        /// Gets the amount of traffic received and sent by the client.
        /// </summary>
        public Traffic Traffic { get; set; }

        #endregion
    }
}

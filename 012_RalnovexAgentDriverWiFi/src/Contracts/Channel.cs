using System.Collections.Generic;
using System.Diagnostics;

namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    /// <summary>
    /// Represents a wifi channel.
    /// </summary>
    [DebuggerDisplay("{Number} {Ssid}")]
    public class Channel : IChannel
    {
        #region Properties

        /// <summary>
        /// Gets or sets the clients connected to the channel.
        /// </summary>
        public IEnumerable<IClient> Clients { get; set; }
        /// <summary>
        /// Gets or sets the number that identifies the channel.
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// Gets or sets the SSID of the channel.
        /// </summary>
        public string Ssid { get; set; }
        /// <summary>
        /// Gets or sets the utilization of the channel.
        /// </summary>
        public int Utilization { get; set; }

        #endregion
    }
}

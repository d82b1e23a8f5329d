using System.Net.NetworkInformation;
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Models
{
    /// <summary>
    /// The <see cref="UbiquitiClient"/> class extends the <see cref="Client"/> class
    /// with Ubiquiti specific information.
    /// </summary>
    public sealed class UbiquitiClient : Client
    {
        /// <summary>
        /// Gets or sets the BSSID.
        /// </summary>
        /// <value>
        /// The BSSID.
        /// </value>
        public PhysicalAddress BssId { get; set; }
    }
}

/*
 * Client model extended with a BssId hardware address, filled from each record's Bssid.
 */
using System.Net.NetworkInformation;
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Models
{
    public sealed class RuckusClient : Client
    {
        public PhysicalAddress BssId { get; set; }
    }
}

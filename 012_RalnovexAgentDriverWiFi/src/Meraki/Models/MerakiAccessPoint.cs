/*
 * Access point that also records the Meraki network it belongs to.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.Meraki.Models
{
    internal sealed class MerakiAccessPoint : AccessPoint
    {
        public string NetworkId { get; set; }
    }
}

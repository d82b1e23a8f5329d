/*
 * Client carrying its Meraki id and its most recent device's serial.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.Meraki.Models
{
    internal sealed class MerakiClient : Client
    {
        public string Id { get; set; }
        public string DeviceSerial { get; set; }
    }
}

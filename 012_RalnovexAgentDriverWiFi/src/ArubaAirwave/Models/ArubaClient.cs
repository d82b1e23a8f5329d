/*
 * Aruba client type; adds no members to the shared Client.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Models
{
    internal class ArubaClient : Client
    {
    }
}

/*
 * Aruba access point type that adds nothing to the shared contract.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Models
{
    public class AirubaAirwaveAccessPoint : AccessPoint
    {
    }
}

/*
 * Factory contract that builds a generic WiFi driver from ArubaAirwave connection details.
 */
using Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0;
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave
{
    public interface IArubaAirwaveDriverFactory
    {
        IWiFiDriver Create(ConnectionDetails connection);
    }
}

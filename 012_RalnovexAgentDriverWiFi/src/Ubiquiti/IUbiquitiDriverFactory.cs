/*
 * Factory contract that builds a generic WiFi driver from Ubiquiti connection details.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti
{
    public interface IUbiquitiDriverFactory
    {
        IWiFiDriver Create(ConnectionDetails connection);
    }
}

/*
 * Factory contract that builds a generic WiFi driver for Ruckus from a basic credential.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus
{
    public interface IRuckusDriverFactory
    {
        IWiFiDriver Create(BasicCredential credential);
    }
}

/*
 * Read-only view of one radio channel: its number, SSID, utilization and connected clients.
 */
using System.Collections.Generic;

namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    public interface IChannel
    {
        IEnumerable<IClient> Clients { get; }
        int Number { get; }
        string Ssid { get; }
        int Utilization { get; }
    }
}

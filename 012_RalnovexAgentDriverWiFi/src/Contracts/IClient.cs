/*
 * Read-only view of a client: its addresses, name and traffic, plus an optional connection time
 * and signal-to-noise ratio.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    public interface IClient
    {
        TimeSpan? ConnectionTime { get; }
        IPAddress IPAddress { get; }
        PhysicalAddress MacAddress { get; }
        string Name { get; }
        float? SignalNoiseRatio { get; }
        Traffic Traffic { get; }
    }
}

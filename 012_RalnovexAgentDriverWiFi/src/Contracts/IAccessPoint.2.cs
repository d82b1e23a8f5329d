using System;
using System.Collections.Generic;

namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    /// <summary>
    /// Vendor-neutral access point view; Uptime is null where the vendor gives none.
    /// </summary>
    public interface IAccessPoint
    {
        IEnumerable<IChannel> Channels { get; }
        int Congestion { get; }
        int Cpu { get; }
        string Identifier { get; }
        string Location { get; }
        string Model { get; }
        string Name { get; }
        string Serial { get; }
        AccessPointState State { get; }
        Traffic Traffic { get; }
        TimeSpan? Uptime { get; }
    }
}

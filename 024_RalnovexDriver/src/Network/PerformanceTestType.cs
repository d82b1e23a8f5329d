using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Driver.Network
{
    public enum PerformanceTestType
    {
        /// <summary>
        /// The kinds of performance test.
        /// </summary>
        Mos,
        Precision,
        HttpServer,

        // The name the drivers give a tunnel's latency, jitter and loss test.
        Tunnel = Precision,

        // The Meraki driver's names: a tunnel's MOS test, and an uplink's loss and latency test.
        TunnelMos = Mos,
        Uplink = Precision,

        // The Fortinet driver's name for a tunnel member's health-check test.
        Path = Precision
    }
}

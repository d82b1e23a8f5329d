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
        Tunnel = Precision
    }
}

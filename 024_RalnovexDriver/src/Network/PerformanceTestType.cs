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
        HttpServer
    }
}

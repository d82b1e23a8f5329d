/*
 * Holds end-to-end metric rows and the test they belong to.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Network
{
    public sealed class EndToEndMetricsList
    {
        public EndToEndMetrics[] Metrics { get; set; }

        public Tests.Test Test { get; set; }
    }
}

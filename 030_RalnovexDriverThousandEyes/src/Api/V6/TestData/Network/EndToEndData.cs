/*
 * One page of end-to-end network test data with its Pages info. In EndToEndMetrics every numeric
 * field is a nullable float, so an absent number stays null rather than 0.
 */
using Ralnovex.Driver.ThousandEyes.Api.V6.Tests;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Network
{
    public sealed class EndToEndData : TestData, IPagedData<EndToEndData>
    {
        public EndToEndMetricsList Net { get; set; }

        public Pages Pages { get; set; }

        public void Merge(EndToEndData other)
        {
            // Merge keeps the earlier From and the later To. For example, 10:00–10:05 merged with
            // 10:05–10:10 spans 10:00–10:10.
            From = From < other.From ? From : other.From;
            To = To > other.To ? To : other.To;
            Net.Metrics = Net.Metrics.Append(other.Net.Metrics);
        }
    }

    public sealed class EndToEndMetrics : Metrics
    {
        public float? AvgLatency { get; set; }

        public string ErrorDetails { get; set; }

        public float? Jitter { get; set; }

        public float? Loss { get; set; }

        public float? MaxLatency { get; set; }

        public float? MinLatency { get; set; }

        public string Server { get; set; }

        public string ServerIP { get; set; }
    }
}

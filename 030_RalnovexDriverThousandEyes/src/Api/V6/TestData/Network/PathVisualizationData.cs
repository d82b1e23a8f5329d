/*
 * One page of path visualization data. Merge widens the time range and joins the PathVis rows.
 * Each PathVisualizationMetrics row names its server and source and lists endpoints with hop
 * count, IP address, path id and response time.
 */
using Ralnovex.Driver.ThousandEyes.Api.V6.Tests;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Network
{
    public sealed class PathVisualizationData : TestData, IPagedData<PathVisualizationData>
    {
        public PathVisualizationMetricsList Net { get; set; }

        public Pages Pages { get; set; }

        public void Merge(PathVisualizationData other)
        {
            // Same range rule as the other data types: the smaller From and the larger To are
            // kept.
            From = From < other.From ? From : other.From;
            To = To > other.To ? To : other.To;
            // Only Net.PathVis is joined; Net.Test keeps this page's value.
            Net.PathVis = Net.PathVis.Append(other.Net.PathVis);
        }
    }

    /// <summary>
    /// One endpoint reached along a path, identified by PathId.
    /// </summary>
    public sealed class PathVisualizationEndpoint
    {
        public int NumberOfHops { get; set; }

        public string IPAddress { get; set; }

        public string PathId { get; set; }

        public int ResponseTime { get; set; }
    }

    public sealed class PathVisualizationMetrics : Metrics
    {
        public string Server { get; set; }

        public string ServerIp { get; set; }

        public string SourceIp { get; set; }

        public string SourcePrefix { get; set; }

        public PathVisualizationEndpoint[] Endpoints { get; set; }
    }

    /// <summary>
    /// Pairs the path rows with the test they came from.
    /// </summary>
    public sealed class PathVisualizationMetricsList
    {
        public PathVisualizationMetrics[] PathVis { get; set; }

        public Test Test { get; set; }
    }
}

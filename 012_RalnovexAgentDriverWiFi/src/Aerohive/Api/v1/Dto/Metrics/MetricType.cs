/*
 * Metric selectors; All is 0, the default, and the other values name single metrics.
 */
namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Metrics
{
    public enum MetricType
    {
        All = 0,

        Clients = 1,

        ChannelUtilization = 2,

        AirtimeUtilization = 3,

        EthernetThroughput = 4
    }
}

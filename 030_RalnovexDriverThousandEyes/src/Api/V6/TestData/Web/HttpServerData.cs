/*
 * One page of HTTP server test data. Merge widens From/To and joins the Web.HttpServer rows. Each
 * HttpServerMetrics row holds per-phase timings as integers, response code and raw headers, SSL
 * cipher, version and certificates, and wire size.
 */
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using Newtonsoft.Json;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Web
{
    public sealed class HttpServerData : TestData, IPagedData<HttpServerData>
    {
        public HttpServerMetricsList Web { get; set; }

        public Pages Pages { get; set; }

        public void Merge(HttpServerData other)
        {
            // The earliest From and latest To are kept. For example, pages covering 09:00–09:05
            // and 09:05–09:10 merge to 09:00–09:10.
            From = From < other.From ? From : other.From;
            To = To > other.To ? To : other.To;
            // Only the row arrays are joined; Web.Test keeps this page's value.
            Web.HttpServer = Web.HttpServer.Append(other.Web.HttpServer);
        }
    }

    public sealed class HttpServerMetrics : Metrics
    {
        public int ConnectTime { get; set; }

        public int DnsTime { get; set; }

        /// <summary>
        /// The converter is given ErrorType.Unknown as its default value.
        /// </summary>
        [JsonConverter(typeof(TolerantEnumConverter), ErrorType.Unknown)]
        public ErrorType ErrorType { get; set; }

        public int NumRedirects { get; set; }

        public int ReceiveTime { get; set; }

        public int RedirectTime { get; set; }

        /// <summary>
        /// Request and response headers are each held as one raw string.
        /// </summary>
        public string RequestHeaders { get; set; }

        public int ResponseCode { get; set; }

        public string ResponseHeaders { get; set; }

        public int ResponseTime { get; set; }

        public string ServerIP { get; set; }

        /// <summary>
        /// Certificates reported for the response, each modeled by SslCertificate.
        /// </summary>
        public SslCertificate[] SslCerts { get; set; }

        public string SslCipher { get; set; }

        public int SslTime { get; set; }

        public string SslVersion { get; set; }

        public int TotalTime { get; set; }

        public int WaitTime { get; set; }

        public int WireSize { get; set; }
    }

    public sealed class HttpServerMetricsList
    {
        public HttpServerMetrics[] HttpServer { get; set; }

        public Tests.Test Test { get; set; }
    }
}

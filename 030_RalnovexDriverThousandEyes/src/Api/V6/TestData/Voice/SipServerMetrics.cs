/*
 * One SIP server metric row, with phase timings in whole numbers, response code, redirect count,
 * availability, raw OPTIONS request and response text, and a list type that pairs the rows with
 * their test.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Voice
{
    public sealed class SipServerMetrics : Metrics
    {
        public string AuthUser { get; set; }

        public float Availability { get; set; }

        public int ConnectTime { get; set; }

        public int DnsTime { get; set; }

        /// <summary>
        /// ErrorType here is plain text, whereas HttpServerMetrics reads its ErrorType through an
        /// enum converter.
        /// </summary>
        public string ErrorType { get; set; }

        public int InviteTime { get; set; }

        public int NumRedirects { get; set; }

        /// <summary>
        /// The OPTIONS exchange is kept as raw strings and is not parsed into fields.
        /// </summary>
        public string OptionsRequest { get; set; }

        public string OptionsResponse { get; set; }

        public string ProblemDetail { get; set; }

        public int RegisterTime { get; set; }

        public int ResponseCode { get; set; }

        public int ResponseTime { get; set; }

        public string ServerIp { get; set; }

        public int TotalTime { get; set; }

        public int WaitTime { get; set; }
    }

    public sealed class SipServerMetricsList
    {
        public SipServerMetrics[] SipMetrics { get; set; }

        public Tests.Test Test { get; set; }
    }
}

/*
 * One RTP stream metric row for voice tests, with codec, MOS, loss, latency, discards, PDV, DSCP
 * and error fields, and a list type that pairs the rows with their test.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Voice
{
    public sealed class RtpStreamMetrics : Metrics
    {
        public string CodecName { get; set; }

        /// <summary>
        /// These are plain floats, unlike EndToEndMetrics, so a value absent from the JSON reads as
        /// 0 rather than null.
        /// </summary>
        public float CodecMaxMos { get; set; }

        public float Discards { get; set; }

        public string Dscp { get; set; }

        public string DscpName { get; set; }

        public string ErrorDetail { get; set; }

        public float Latency { get; set; }

        public float Loss { get; set; }

        public float Mos { get; set; }

        public float Pdv { get; set; }

        public string ServerIp { get; set; }
    }

    public sealed class RtpStreamMetricsList
    {
        public RtpStreamMetrics[] Metrics { get; set; }

        public Tests.Test Test { get; set; }
    }
}

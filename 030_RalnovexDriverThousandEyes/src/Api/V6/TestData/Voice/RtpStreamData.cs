/*
 * One page of RTP stream voice data. Merge keeps the earliest From and latest To and joins
 * Voice.Metrics via Append.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Voice
{
    public sealed class RtpStreamData : TestData, IPagedData<RtpStreamData>
    {
        public RtpStreamMetricsList Voice { get; set; }

        public Pages Pages { get; set; }

        public void Merge(RtpStreamData other)
        {
            From = From < other.From ? From : other.From;
            To = To > other.To ? To : other.To;
            Voice.Metrics = Voice.Metrics.Append(other.Voice.Metrics);
        }
    }
}

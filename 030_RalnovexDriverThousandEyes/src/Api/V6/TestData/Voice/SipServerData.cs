/*
 * One page of SIP server voice data. Merge keeps the earliest From and latest To and joins
 * Voice.SipMetrics via Append, leaving Voice.Test as it was.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Voice
{
    public sealed class SipServerData : TestData, IPagedData<SipServerData>
    {
        public SipServerMetricsList Voice { get; set; }

        public Pages Pages { get; set; }

        public void Merge(SipServerData other)
        {
            From = From < other.From ? From : other.From;
            To = To > other.To ? To : other.To;
            Voice.SipMetrics = Voice.SipMetrics.Append(other.Voice.SipMetrics);
        }
    }
}

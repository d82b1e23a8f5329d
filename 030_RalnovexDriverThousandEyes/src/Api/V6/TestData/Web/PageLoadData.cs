/*
 * One page of page load test data with Pages info. Merge keeps the earliest From and latest To and
 * joins the Web.PageLoad rows. PageLoadMetrics holds response time, total size, object and error
 * counts, DOM and page load times as integers.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Web
{
    public sealed class PageLoadData : TestData, IPagedData<PageLoadData>
    {
        public PageLoadMetricsList Web { get; set; }

        public Pages Pages { get; set; }

        public void Merge(PageLoadData other)
        {
            From = From < other.From ? From : other.From;
            To = To > other.To ? To : other.To;
            // Web.Test is left as this page's value.
            Web.PageLoad = Web.PageLoad.Append(other.Web.PageLoad);
        }
    }

    public sealed class PageLoadMetrics : Metrics
    {
        public int ResponseTime { get; set; }

        public int TotalSize { get; set; }

        public int NumObjects { get; set; }

        public int NumErrors { get; set; }

        public int DomLoadTime { get; set; }

        public int PageLoadTime { get; set; }
    }

    public sealed class PageLoadMetricsList
    {
        public PageLoadMetrics[] PageLoad { get; set; }

        public Tests.Test Test { get; set; }
    }
}

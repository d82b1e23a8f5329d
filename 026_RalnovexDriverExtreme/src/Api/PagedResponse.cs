/*
 * Maps the paging envelope of list replies. The base class holds the page counters and the generic
 * subclass adds Data, one page of items. GetPageAsync stops on null or empty Data and otherwise
 * uses TotalPages to decide how many more pages to request.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Extreme.Api
{
    [DebuggerDisplay("Page {" + nameof(Page) + "} of " + nameof(TotalPages) + ": {" + nameof(TotalPages) + "}. Total Results: {" + nameof(TotalCount) + "}")]
    internal class PagedResponse
    {
        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("total_pages")]
        public int TotalPages { get; set; }

        [JsonProperty("total_count")]
        public int TotalCount { get; set; }
    }

    [DebuggerDisplay("Page {" + nameof(Page) + "} of " + nameof(TotalPages) + ": {" + nameof(TotalPages) + "}. Total Results: {" + nameof(TotalCount) + "}")]
    internal sealed class PagedResponse<T> : PagedResponse
    {
        public List<T> Data { get; set; }
    }
}

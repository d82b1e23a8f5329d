/*
 * Holds one response page: a list of T records with a total count, a has-more flag, a first index
 * and an extra string.
 */
using System.Collections.Generic;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9
{
    public sealed class ResponseDto<T>
    {
        public int TotalCount { get; set; }

        public bool HasMore { get; set; }

        public int FirstIndex { get; set; }

        public List<T> List { get; set; }

        public string Extra { get; set; }
    }
}

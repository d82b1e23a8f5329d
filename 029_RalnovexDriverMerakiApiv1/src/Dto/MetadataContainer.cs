/*
 * Holds one page of items together with the paging metadata.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class MetadataContainer<T>
        where T : new()
    {
        [JsonProperty("items")]
        public List<T> Items { get; set; }

        [JsonProperty("meta")]
        public Metadata Meta { get; set; }

        public bool IsCompleted
        {
            get
            {
                // Paging is done when the page is null or empty, or when Remaining is 0. When
                // Items has entries, Meta, Counts and Items must all be set, or this throws.
                return Items == null || Items.Count == 0 || Meta.Counts.Items.Remaining == 0;
            }
        }
    }
}

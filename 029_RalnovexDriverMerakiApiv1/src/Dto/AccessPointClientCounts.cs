using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    /// <summary>
    /// Represents clients associated with APs - https://dashboard.meraki.com/manage/support/article/508
    /// </summary>
    public sealed class AccessPointClientCounts
    {        
        /// <summary>
        /// Counts of of client status connection. Online / Total
        /// </summary>
        [JsonProperty("byStatus")]
        public CountByStatus ByStatus { get; set; }
    }
}

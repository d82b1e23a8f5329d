/*
 * Describes for Json.NET the JSON envelope of the API's answers: a typed payload, an error and
 * paging figures, each mapped by its JSON field name.
 */
using Newtonsoft.Json;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto
{
    /// <summary>
    /// The envelope of every answer: the data, or an error, and the page it is.
    /// </summary>
    public sealed class AerohiveDto<T>
    {
        [JsonProperty("data")]
        public T Data { get; set; }

        /// <summary>
        /// Stays null when the answer carries no error field.
        /// </summary>
        [JsonProperty("error")]
        public RestApiError Error { get; set; }

        [JsonProperty("pagination")]
        public PaginationInfo Pagination { get; set; }
    }

    /// <summary>
    /// Any number left out of the JSON stays 0.
    /// </summary>
    public sealed class PaginationInfo
    {
        [JsonProperty("countInPage")]
        public int CountInPage { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }
    }

    public sealed class RestApiError
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("moreInfo")]
        public string MoreInfo { get; set; }

        [JsonProperty("rawMessage")]
        public string RawMessage { get; set; }

        [JsonProperty("status")]
        public long Status { get; set; }
    }
}

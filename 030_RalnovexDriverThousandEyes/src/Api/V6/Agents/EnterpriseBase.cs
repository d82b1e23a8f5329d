/*
 * Abstract base for the fields shared by EnterpriseAgent and EnterpriseClusterAgent: creation
 * date, error details, IPv6 policy, browser cache flag, resolution prefixes and utilization. Being
 * abstract, it is never created directly.
 */
using System;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public abstract class EnterpriseBase : Agent
    {
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime CreatedDate { get; set; }

        public ErrorDetail[] ErrorDetails { get; set; }

        /// <summary>
        /// The converter is given IPv6Policy.Unknown, the zero value with no EnumMember name.
        /// </summary>
        [JsonConverter(typeof(TolerantEnumConverter), IPv6Policy.Unknown)]
        public IPv6Policy IPv6Policy { get; set; }

        [JsonConverter(typeof(BoolConverter))]
        public bool KeepBrowserCache { get; set; }

        public string[] LocalResolutionPrefixes { get; set; }

        public int Utilization { get; set; }
    }
}

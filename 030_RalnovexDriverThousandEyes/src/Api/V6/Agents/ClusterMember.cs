/*
 * One member of an enterprise cluster agent, with its state, addresses, last-seen time, network,
 * prefix, test target and utilization.
 */
using System;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public sealed class ClusterMember
    {
        /// <summary>
        /// The converter is given AgentState.Unknown, the zero value that an unset property also
        /// holds.
        /// </summary>
        [JsonConverter(typeof(TolerantEnumConverter), AgentState.Unknown)]
        public AgentState AgentState { get; set; }

        public string[] IPAddresses { get; set; }

        /// <summary>
        /// Newtonsoft's IsoDateTimeConverter reads this, so the JSON value must be an ISO 8601 date
        /// string.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime LastSeen { get; set; }

        public int MemberId { get; set; }

        public string Name { get; set; }

        public string Network { get; set; }

        public string Prefix { get; set; }

        public string[] PublicIPAddresses { get; set; }

        public string TargetForTests { get; set; }

        public int Utilization { get; set; }
    }
}

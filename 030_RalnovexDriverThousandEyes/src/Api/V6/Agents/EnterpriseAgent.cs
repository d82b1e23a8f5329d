/*
 * Single enterprise agent subtype, chosen when AgentType is Enterprise. It adds state, an enabled
 * flag, hostname, last-seen time, network, prefix and test target to the fields in EnterpriseBase.
 */
using System;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public sealed class EnterpriseAgent : EnterpriseBase
    {
        [JsonConverter(typeof(TolerantEnumConverter), AgentState.Unknown)]
        public AgentState AgentState { get; set; }

        [JsonConverter(typeof(BoolConverter))]
        public bool Enabled { get; set; }

        public string Hostname { get; set; }

        /// <summary>
        /// Parsed by IsoDateTimeConverter, so an ISO 8601 string is expected.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime LastSeen { get; set; }

        public string Network { get; set; }

        public string Prefix { get; set; }

        public string TargetForTests { get; set; }
    }
}

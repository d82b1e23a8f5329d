/*
 * Base agent model. JsonSubtypes picks the concrete class from the AgentType property: Enterprise,
 * Enterprise Cluster and Cloud map to their subclasses, and Unknown maps to Agent itself.
 */
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters;
using JsonSubTypes;
using Newtonsoft.Json;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    [JsonConverter(typeof(JsonSubtypes), "AgentType")]
    [JsonSubtypes.KnownSubType(typeof(Agent), AgentType.Unknown)]
    [JsonSubtypes.KnownSubType(typeof(EnterpriseAgent), AgentType.Enterprise)]
    [JsonSubtypes.KnownSubType(typeof(EnterpriseClusterAgent), AgentType.EnterpriseCluster)]
    [JsonSubtypes.KnownSubType(typeof(CloudAgent), AgentType.Cloud)]
    public class Agent
    {
        public int AgentId { get; set; }

        public string AgentName { get; set; }

        /// <summary>
        /// The converter is given AgentType.Unknown. The subtype table above maps that same value
        /// back to the base Agent class.
        /// </summary>
        [JsonConverter(typeof(TolerantEnumConverter), AgentType.Unknown)]
        public AgentType AgentType { get; set; }

        public string CountryId { get; set; }

        public InterfaceIPMapping[] InterfaceIPMapping { get; set; }

        public string[] IPAddresses { get; set; }

        public string Location { get; set; }

        public string[] PublicIPAddresses { get; set; }
    }
}

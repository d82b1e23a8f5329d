/*
 * Agent kinds keyed by EnumMember names. Unknown is 0 with no name, and EnterpriseCluster maps to
 * "Enterprise Cluster", with a space.
 */
using System.Runtime.Serialization;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public enum AgentType
    {
        Unknown = 0,

        [EnumMember(Value = "Cloud")]
        Cloud,

        [EnumMember(Value = "Enterprise")]
        Enterprise,

        [EnumMember(Value = "Enterprise Cluster")]
        EnterpriseCluster
    }
}

/*
 * Cluster agent subtype, chosen for Enterprise Cluster, adding its member list.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public sealed class EnterpriseClusterAgent : EnterpriseBase
    {
        public ClusterMember[] ClusterMembers { get; set; }
    }
}

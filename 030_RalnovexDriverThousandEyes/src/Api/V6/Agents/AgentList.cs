/*
 * One page of agents with its Pages info. Merge sets Agents to Append of this page's agents and
 * the other page's agents.
 */
namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public sealed class AgentList : IPagedData<AgentList>
    {
        public Agent[] Agents { get; set; }

        public Pages Pages { get; set; }

        public void Merge(AgentList other)
        {
            Agents = Agents.Append(other.Agents);
        }
    }
}

/*
 * Declares agent listing, optionally narrowed to one account group id, with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    public interface IAgentsApi
    {
        Task<AgentList> GetAgentsAsync(int? accountGroupId = null, CancellationToken cancellationToken = default);
    }
}

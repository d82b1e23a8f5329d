/*
 * Serves the agents endpoint over ApiBase, whose client, policy, logger and serializer come from
 * the constructor. GetAgentsAsync builds a relative URI and passes it to the base GetAsync, typed
 * to AgentList.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization;
using log4net;
using Polly;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Agents
{
    internal sealed class AgentsApi : ApiBase, IAgentsApi
    {
        public AgentsApi(HttpClient client, AsyncPolicy<HttpResponseMessage> policy, ILog log, ISerializer serializer)
            : base(client, policy, log, serializer)
        {
        }

        /// <summary>
        /// The request URI includes accountGroupId as the aid query parameter when it is given.
        /// </summary>
        public Task<AgentList> GetAgentsAsync(int? accountGroupId = null, CancellationToken cancellationToken = default)
        {
            // For example, accountGroupId 42 gives agents.json?aid=42. The value is concatenated
            // as is, so its sign is not checked here.
            var uri = accountGroupId.HasValue ? "agents.json?aid=" + accountGroupId.Value : "agents.json";
            return GetAsync<AgentList>(uri, cancellationToken);
        }
    }
}

/*
 * Serves the administrative endpoint on top of ApiBase, which receives the client, Polly policy,
 * logger and serializer from the constructor. GetAccountGroupsAsync passes the relative path
 * account-groups.json to the base GetAsync, typed to AccountGroupList, and returns that task
 * unchanged.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization;
using log4net;
using Polly;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Administrative
{
    internal sealed class AdministrativeApi : ApiBase, IAdministrativeApi
    {
        public AdministrativeApi(HttpClient client, AsyncPolicy<HttpResponseMessage> policy, ILog log, ISerializer serializer)
            : base(client, policy, log, serializer)
        {
        }

        public Task<AccountGroupList> GetAccountGroupsAsync(CancellationToken cancellationToken = default)
        {
            return GetAsync<AccountGroupList>("account-groups.json", cancellationToken);
        }
    }
}

/*
 * Declares one operation: fetching the account group list, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Administrative
{
    public interface IAdministrativeApi
    {
        Task<AccountGroupList> GetAccountGroupsAsync(CancellationToken cancellationToken = default);
    }
}

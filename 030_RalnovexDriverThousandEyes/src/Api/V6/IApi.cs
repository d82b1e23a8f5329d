/*
 * Root contract for the V6 API. It exposes one sub-API each for administrative, agents, tests and
 * test data calls, plus a status query.
 */
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.ThousandEyes.Api.V6.Administrative;
using Ralnovex.Driver.ThousandEyes.Api.V6.Agents;
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData;
using Ralnovex.Driver.ThousandEyes.Api.V6.Tests;

namespace Ralnovex.Driver.ThousandEyes.Api.V6
{
    public interface IApi
    {
        IAdministrativeApi Administrative { get; }

        IAgentsApi Agents { get; }

        ITestsApi Tests { get; }

        ITestDataApi TestData { get; }

        Task<Status> GetStatusAsync(CancellationToken cancellationToken = default);
    }
}

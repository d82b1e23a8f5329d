/*
 * Client-level contract with three queries: discovery data; polling data for given end-to-end and
 * HTTP server test ids over a from–to range; and setup data as a list of account groups. Only the
 * polling query requires a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.ThousandEyes.Api.V6.Administrative;

namespace Ralnovex.Driver.ThousandEyes
{
    public interface IApiClient
    {
        Task<DiscoveryData> QueryDiscoveryDataAsync(CancellationToken cancellationToken = default);

        Task<PollingData> QueryPollingDataAsync(
            IEnumerable<int> endToEndTestIds,
            IEnumerable<int> httpServerTestIds,
            DateTime from,
            DateTime to,
            CancellationToken cancellationToken);

        Task<List<AccountGroup>> QuerySetupDataAsync(CancellationToken cancellationToken = default);
    }
}

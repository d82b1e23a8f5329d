using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0.Dto;

namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api
{
    /// <summary>
    /// AuthenticateAsync does not query anything itself, so callers must refresh it before the
    /// session lapses or queries may fail.
    /// </summary>
    public interface IArubaAirwaveApi
    {
        /// <summary>
        /// Refreshes authentication with the ArubaAirwave. Should be called periodically by the caller.
        /// </summary>
        Task AuthenticateAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Queries for all access points known to the ArubaAirwave.
        /// </summary>
        Task<IList<AccessPointDto>> QueryAccessPointsAsync(CancellationToken cancellationToken);
    }
}

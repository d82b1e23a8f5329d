/*
 * Declares asynchronous queries for one test's measurement data: end-to-end, HTTP server, page
 * load, path visualization and RTP stream results. Each kind comes as a pair of overloads, one
 * taking a TimeSpan window and one taking an explicit from/to DateTime range. Every method also
 * accepts an optional account group and a cancellation token.
 */
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Network;
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Voice;
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Web;
using Ralnovex.Driver.ThousandEyes.Api.V6.Tests;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData
{
    public interface ITestDataApi
    {
        /// <summary>
        /// Only the end-to-end query takes a Direction; it defaults to null, so no direction is
        /// passed unless the caller gives one.
        /// </summary>
        Task<EndToEndData> GetEndToEndDataAsync(int testId, TimeSpan window, int? accountGroupId = null, Direction? direction = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Same end-to-end query, but bounded by explicit from and to instants instead of a
        /// TimeSpan window.
        /// </summary>
        Task<EndToEndData> GetEndToEndDataAsync(int testId, DateTime from, DateTime to, int? accountGroupId = null, Direction? direction = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<HttpServerData> GetHttpServerDataAsync(int testId, TimeSpan window, int? accountGroupId = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<HttpServerData> GetHttpServerDataAsync(int testId, DateTime from, DateTime to, int? accountGroupId = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<PageLoadData> GetPageLoadDataAsync(int testId, TimeSpan window, int? accountGroupId = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<PageLoadData> GetPageLoadDataAsync(int testId, DateTime from, DateTime to, int? accountGroupId = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// A null accountGroupId, the default for every method here, passes no account group.
        /// </summary>
        Task<PathVisualizationData> GetPathVisualizationDataAsync(int testId, TimeSpan window, int? accountGroupId = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<PathVisualizationData> GetPathVisualizationDataAsync(int testId, DateTime from, DateTime to, int? accountGroupId = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<RtpStreamData> GetRtpStreamDataAsync(int testId, TimeSpan window, int? accountGroupId = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<RtpStreamData> GetRtpStreamDataAsync(int testId, DateTime from, DateTime to, int? accountGroupId = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}

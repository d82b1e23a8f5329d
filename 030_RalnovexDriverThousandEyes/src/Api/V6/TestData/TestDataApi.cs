/*
 * Builds the test data requests for end-to-end, path visualization, HTTP server, page load and RTP
 * stream results. Each kind has two overloads: one takes a trailing window and one an explicit
 * from–to range. Both check their arguments in the matching ToQueryString helper, which returns a
 * QueryString. They then pass a relative path of the form category/kind/{testId}.json, followed by
 * that query, to ApiBase.GetAsync, typed to the result class. Only the end-to-end calls also take
 * a direction.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.ThousandEyes.Api.V6.Serialization;
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Network;
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Voice;
using Ralnovex.Driver.ThousandEyes.Api.V6.TestData.Web;
using Ralnovex.Driver.ThousandEyes.Api.V6.Tests;
using log4net;
using Polly;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.TestData
{
    internal sealed class TestDataApi : ApiBase, ITestDataApi
    {
        public TestDataApi(HttpClient client, AsyncPolicy<HttpResponseMessage> policy, ILog log, ISerializer serializer)
            : base(client, policy, log, serializer)
        {
        }

        /// <summary>
        /// Window overload. The method is not async, so any argument exception is thrown at the
        /// call itself, before a Task is returned.
        /// </summary>
        public Task<EndToEndData> GetEndToEndDataAsync(int testId, TimeSpan window, int? accountGroupId = null, Direction? direction = null, CancellationToken cancellationToken = default)
        {
            // Rejects a value outside Direction's declared members, such as (Direction)99, before
            // any other argument is checked. A null direction skips this test.
            if (direction.HasValue && !Enum.IsDefined(typeof(Direction), direction.Value))
            {
                throw new InvalidEnumArgumentException(nameof(direction), (int) direction.Value, typeof(Direction));
            }

            // Casting the nullable to Enum boxes it: null becomes a null reference and a set value
            // becomes its boxed member. How either is written is left to WithParameter.
            var query = ToQueryString(testId, window, accountGroupId)
                .WithParameter("direction", (Enum) direction);

            // For example, testId 7 gives net/metrics/7.json, followed directly by the query's
            // string form.
            var uri = $"net/metrics/{testId}.json{query}";
            return GetAsync<EndToEndData>(uri, cancellationToken);
        }

        /// <summary>
        /// Range overload: the same direction check comes first, then ToQueryString checks from, to
        /// and the account group.
        /// </summary>
        public Task<EndToEndData> GetEndToEndDataAsync(int testId, DateTime from, DateTime to, int? accountGroupId = null, Direction? direction = null, CancellationToken cancellationToken = default)
        {
            if (direction.HasValue && !Enum.IsDefined(typeof(Direction), direction.Value))
            {
                throw new InvalidEnumArgumentException(nameof(direction), (int) direction.Value, typeof(Direction));
            }

            var query = ToQueryString(testId, from, to, accountGroupId)
                .WithParameter("direction", (Enum) direction);

            var uri = $"net/metrics/{testId}.json{query}";
            return GetAsync<EndToEndData>(uri, cancellationToken);
        }

        /// <summary>
        /// HTTP server results take no direction; only the window, test id and account group go
        /// into the request.
        /// </summary>
        public Task<HttpServerData> GetHttpServerDataAsync(int testId, TimeSpan window, int? accountGroupId = null, CancellationToken cancellationToken = default)
        {
            var query = ToQueryString(testId, window, accountGroupId);
            var uri = $"web/http-server/{testId}.json{query}";
            return GetAsync<HttpServerData>(uri, cancellationToken);
        }

        public Task<HttpServerData> GetHttpServerDataAsync(int testId, DateTime from, DateTime to, int? accountGroupId = null, CancellationToken cancellationToken = default)
        {
            var query = ToQueryString(testId, from, to, accountGroupId);
            var uri = $"web/http-server/{testId}.json{query}";
            return GetAsync<HttpServerData>(uri, cancellationToken);
        }

        public Task<PageLoadData> GetPageLoadDataAsync(int testId, TimeSpan window, int? accountGroupId = null, CancellationToken cancellationToken = default)
        {
            var query = ToQueryString(testId, window, accountGroupId);
            var uri = $"web/page-load/{testId}.json{query}";
            return GetAsync<PageLoadData>(uri, cancellationToken);
        }

        public Task<PageLoadData> GetPageLoadDataAsync(int testId, DateTime from, DateTime to, int? accountGroupId = null, CancellationToken cancellationToken = default)
        {
            var query = ToQueryString(testId, from, to, accountGroupId);
            var uri = $"web/page-load/{testId}.json{query}";
            return GetAsync<PageLoadData>(uri, cancellationToken);
        }

        public Task<PathVisualizationData> GetPathVisualizationDataAsync(int testId, TimeSpan window, int? accountGroupId = null, CancellationToken cancellationToken = default)
        {
            var query = ToQueryString(testId, window, accountGroupId);
            var uri = $"net/path-vis/{testId}.json{query}";
            return GetAsync<PathVisualizationData>(uri, cancellationToken);
        }

        public Task<PathVisualizationData> GetPathVisualizationDataAsync(int testId, DateTime from, DateTime to, int? accountGroupId = null, CancellationToken cancellationToken = default)
        {
            var query = ToQueryString(testId, from, to, accountGroupId);
            var uri = $"net/path-vis/{testId}.json{query}";
            return GetAsync<PathVisualizationData>(uri, cancellationToken);
        }

        public Task<RtpStreamData> GetRtpStreamDataAsync(int testId, TimeSpan window, int? accountGroupId = null, CancellationToken cancellationToken = default)
        {
            var query = ToQueryString(testId, window, accountGroupId);
            var uri = $"voice/rtp-stream/{testId}.json{query}";
            return GetAsync<RtpStreamData>(uri, cancellationToken);
        }

        public Task<RtpStreamData> GetRtpStreamDataAsync(int testId, DateTime from, DateTime to, int? accountGroupId = null, CancellationToken cancellationToken = default)
        {
            var query = ToQueryString(testId, from, to, accountGroupId);
            var uri = $"voice/rtp-stream/{testId}.json{query}";
            return GetAsync<RtpStreamData>(uri, cancellationToken);
        }

        /// <summary>
        /// Checks a from–to request and builds its query. testId is only range-checked here,
        /// because callers place it in the path, not in the query.
        /// </summary>
        private static QueryString ToQueryString(int testId, DateTime from, DateTime to, int? accountGroupId)
        {
            // Zero is accepted; only negative ids throw.
            if (testId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(testId), testId, "Must be >=0.");
            }

            // DateTime.MinValue, which is also default(DateTime), counts as unset. Each end is
            // checked before the order test, so the error names the unset one.
            if (from == DateTime.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(from), from, "From is an uninitialized date");
            }

            if (to == DateTime.MinValue)
            {
                throw new ArgumentOutOfRangeException(nameof(to), to, "To is an uninitialized date.");
            }

            // Equal values pass. For example, a to one second earlier than from throws, naming to.
            if (to < from)
            {
                throw new ArgumentOutOfRangeException(nameof(to), to, "To must be a later date than from.");
            }

            // Lifted comparison: null < 0 is false, so a missing account group passes and -1
            // throws. .Value below is reached only when a value exists.
            if (accountGroupId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(accountGroupId), accountGroupId.Value, "Must be >=0.");
            }

            // Parameters are added in the order from, to, aid; a null aid is handed to
            // WithParameter as is.
            return QueryString
                .Build
                .WithParameter("from", from)
                .WithParameter("to", to)
                .WithParameter("aid", accountGroupId);
        }

        /// <summary>
        /// Window variant of the same checks, producing only window and aid parameters.
        /// </summary>
        private static QueryString ToQueryString(int testId, TimeSpan window, int? accountGroupId)
        {
            if (testId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(testId), testId, "Must be >=0.");
            }

            // TimeSpan.Zero passes; a window of minus one second throws.
            if (window < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(window), window, "Must be >=0 seconds.");
            }

            if (accountGroupId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(accountGroupId), accountGroupId.Value, "Must be >=0.");
            }

            // The TimeSpan goes to WithParameter unchanged, so its text form is decided there.
            return QueryString
                .Build
                .WithParameter("window", window)
                .WithParameter("aid", accountGroupId);
        }
    }
}

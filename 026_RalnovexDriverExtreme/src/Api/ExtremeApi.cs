/*
 * Wraps an HTTP API behind a bearer-token session. LoginAsync or SwitchAccountAsync store the
 * token and its expiry, and AddRequestHeaders attaches it to requests. Every other public call
 * except LogoutAsync first runs ValidateIsLoggedIn against the injected clock. LogoutAsync clears
 * that shared state whether or not the server call succeeds. Device listing goes through
 * GetPagesAsync, which reads page one to learn the page count and then fetches the remaining pages
 * concurrently into a shared bag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Api;
using Ralnovex.Driver.Serialization;
using log4net;
using Polly;

namespace Ralnovex.Driver.Extreme.Api
{
    internal sealed class ExtremeApi : ApiBase, IExtremeApi
    {
        /// <summary>
        /// Unix epoch as UTC, used both to convert times to milliseconds and as the lower bound in
        /// ValidateTimeRange, so those milliseconds are never negative.
        /// </summary>
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Time source that ValidateIsLoggedIn compares with tokenExpiry; the constructor rejects
        /// null.
        /// </summary>
        private readonly Func<DateTime> clock;
        /// <summary>
        /// Token from the last accepted login or switch. Null or empty means not authenticated, and
        /// LogoutAsync resets it to null.
        /// </summary>
        private string token;
        /// <summary>
        /// Instant after which ValidateIsLoggedIn rejects the token; it is set to now plus
        /// ExpiresIn seconds.
        /// </summary>
        private DateTime tokenExpiry;

        public ExtremeApi(HttpClient client, ISerializer serializer, IAsyncPolicy<HttpResponseMessage> policy, ILog log, Func<DateTime> clock)
            : base(client, serializer, policy, log)
        {
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        /// <summary>
        /// Zero after LoginAsync and LogoutAsync; set to the id passed to SwitchAccountAsync once
        /// that switch is accepted.
        /// </summary>
        public long AccountId { get; private set; }
        /// <summary>
        /// Checks only that a token exists, not its expiry, so this can be true while
        /// ValidateIsLoggedIn still throws for an expired token.
        /// </summary>
        public bool IsAuthenticated => !string.IsNullOrEmpty(token);

        /// <summary>
        /// Posts the HTTP method name and URI to the permissions-check endpoint and returns the
        /// roles allowed for that request.
        /// </summary>
        public Task<ApiPermissions> CheckPermissionsAsync(HttpMethod method, string uri, CancellationToken cancellationToken)
        {
            ValidateIsLoggedIn();

            var request = new CheckPermissionsRequest { Method = method.Method, Uri = uri };
            return PostAsync<ApiPermissions>(Endpoint.CheckPermissions, cancellationToken, request);
        }

        /// <summary>
        /// Maps each of four endpoint URIs to whether the current token's role is among the roles
        /// allowed for it. The token details are fetched first, then the four checks run
        /// concurrently, and a failed check records false. After all have finished, one stored
        /// exception is rethrown (the last stored if several fail), so callers get either the full
        /// map or an exception.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, bool>> CheckPermissionsAsync(CancellationToken cancellationToken)
        {
            ValidateIsLoggedIn();

            // Shared by the concurrent Check calls; writes go through syncObj.
            Exception exception = null;
            var tokenDetails = await GetApiTokenDetails(cancellationToken);
            var results = new ConcurrentDictionary<string, bool>();
            var syncObj = new object();

            async Task Check(string uri, Task<ApiPermissions> permissionsTask)
            {
                try
                {
                    var permissions = await permissionsTask;
                    results.TryAdd(uri, HasRole(permissions));
                }
                catch(Exception e)
                {
                    results.TryAdd(uri, false);
                    lock(syncObj) { exception = e; }
                }
            }

            // Matches the token's role against each allowed role, ignoring case; an empty Roles
            // list yields false.
            bool HasRole(ApiPermissions permissions)
            {
                foreach(var role in permissions.Roles)
                {
                    if(string.Equals(tokenDetails.Role, role, StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                return false;
            }

            // The format slots are filled with zeros, giving for example
            // /devices/0/interfaces/wifi?startTime=0&endTime=0 and /account/:switch?id=0.
            var self = string.Format(Endpoint.GetDeviceWiFiInterfaceStats, 0, 0, 0);
            var devices = Endpoint.ListDevices;
            var account = Endpoint.ListExternalAccounts;
            var switchAccount = string.Format(Endpoint.SwitchAccount, 0);

            // Each permission request starts as an argument here, before WhenAll, so the four
            // calls overlap. Switching is checked as POST and the other three as GET.
            await Task.WhenAll(
                Check(self, CheckPermissionsAsync(HttpMethod.Get, self, cancellationToken)),
                Check(devices, CheckPermissionsAsync(HttpMethod.Get, devices, cancellationToken)),
                Check(account, CheckPermissionsAsync(HttpMethod.Get, account, cancellationToken)),
                Check(switchAccount, CheckPermissionsAsync(HttpMethod.Post, switchAccount, cancellationToken)));

            if(exception != null)
                throw exception;

            return results;
        }

        public Task<ApiTokenDetails> GetApiTokenDetails(CancellationToken cancellationToken)
        {
            ValidateIsLoggedIn();
            return GetAsync<ApiTokenDetails>(Endpoint.GetApiTokenDetails, cancellationToken);
        }

        /// <summary>
        /// Converts both bounds to Unix milliseconds and formats them into the query together with
        /// the device id.
        /// </summary>
        public async Task<List<DeviceInterfaceStats>> GetDeviceWiFiInterfaceStatsAsync(long deviceId, DateTime startTime, DateTime endTime, CancellationToken cancellationToken)
        {
            ValidateIsLoggedIn();
            ValidateTimeRange(startTime, endTime);

            var start = ToUnixTimeMilliseconds(startTime);
            var end = ToUnixTimeMilliseconds(endTime);
            var uri = string.Format(Endpoint.GetDeviceWiFiInterfaceStats, deviceId, start, end);

            return await GetAsync<List<DeviceInterfaceStats>>(uri, cancellationToken);
        }

        public async Task<List<LocationNode>> GetLocationTreeAsync(CancellationToken cancellationToken)
        {
            ValidateIsLoggedIn();

            return await GetAsync<List<LocationNode>>(Endpoint.GetLocationTree, cancellationToken);
        }

        public async Task<List<Device>> ListDevicesAsync(CancellationToken cancellationToken)
        {
            ValidateIsLoggedIn();

            return await GetPagesAsync<Device>(Endpoint.ListDevices, Endpoint.ListDevicesLimit, null, cancellationToken);
        }

        /// <summary>
        /// Argument checks run before the login check, so a null or empty views sequence raises an
        /// argument exception even when logged out.
        /// </summary>
        public async Task<List<Device>> ListDevicesAsync(IEnumerable<ListDevicesView> views, CancellationToken cancellationToken)
        {
            if(views is null)
                throw new ArgumentNullException(nameof(views));

            // "G" formatting yields member names, so Basic and Status become views=Basic,Status;
            // renaming an enum member changes what is sent.
            var viewsList = views.Select(view => view.ToString("G")).ToList();

            if(viewsList.Count == 0)
                throw new ArgumentException("At least one view must be specified", nameof(views));

            ValidateIsLoggedIn();

            var queryString = new QueryString
            {
                { "views", string.Join(",", viewsList) }
            };
            return await GetPagesAsync<Device>(Endpoint.ListDevices, Endpoint.ListDevicesLimit, queryString, cancellationToken);
        }

        public async Task<List<ExternalAccount>> ListExternalAccounts(CancellationToken cancellationToken)
        {
            ValidateIsLoggedIn();

            return await GetAsync<List<ExternalAccount>>(Endpoint.ListExternalAccounts, cancellationToken);
        }

        /// <summary>
        /// AccountId is reset before HandleLoginResponse runs, so it is zero even when the token
        /// type is rejected.
        /// </summary>
        public async Task LoginAsync(string username, string password, CancellationToken cancellationToken)
        {
            var request = new LoginRequest
            {
                Username = username,
                Password = password
            };

            var response = await PostAsync<LoginResponse>("login", cancellationToken, request);
            AccountId = 0; // Login response doesn't include the account ID.
            HandleLoginResponse(response);
        }

        /// <summary>
        /// The finally block clears the session whether the logout post succeeds, fails or is
        /// cancelled, and every failure is swallowed. Only the token's presence is checked, so an
        /// expired token is still posted.
        /// </summary>
        public async Task LogoutAsync(CancellationToken cancellationToken)
        {
            if(string.IsNullOrEmpty(token))
                return; // Not authenticated; nothing to do.

            try
            {
                await PostAsync<object>("logout", cancellationToken, null);
            }
            catch(Exception)
            {
                // Ignore any errors.
                return;
            }
            finally
            {
                AccountId = 0;
                token = null;
                tokenExpiry = DateTime.MinValue;
            }
        }

        /// <summary>
        /// AccountId is assigned only after HandleLoginResponse accepts the reply, so a rejected
        /// reply leaves the previous AccountId in place.
        /// </summary>
        public async Task SwitchAccountAsync(long id, CancellationToken cancellationToken)
        {
            ValidateIsLoggedIn();

            var uri = string.Format(Endpoint.SwitchAccount, id);
            var response = await PostAsync<LoginResponse>(uri, cancellationToken, null);

            HandleLoginResponse(response);
            AccountId = id; // Switch account response doesn't include the account ID, so we set it here.
        }

        /// <summary>
        /// With no token held, the Authorization header is left unset.
        /// </summary>
        protected override void AddRequestHeaders(HttpRequestMessage request)
        {
            if(token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        /// <summary>
        /// Adds one page's items to the shared bag and returns the server's total page count, or 0
        /// when the page has no data.
        /// </summary>
        private async Task<int> GetPageAsync<T>(int page, int limit, string uri, QueryString queryString, ConcurrentBag<T> results, CancellationToken cancellationToken)
        {
            // Each call builds its own QueryString, seeded from the caller's when one is given,
            // before adding page and limit. The caller's instance is passed to every concurrent
            // page call.
            var qs = queryString == null ? new QueryString() : new QueryString(queryString);
            qs.Add("page", page);
            qs.Add("limit", limit);
            var uriWithQueryString = qs.AddQueryString(uri);

            var response = await GetAsync<PagedResponse<T>>(uriWithQueryString, cancellationToken);

            if(response?.Data is null || response.Data.Count == 0)
                return 0; // No more results.

            foreach(var item in response.Data)
                results.Add(item);

            return response.TotalPages;
        }

        /// <summary>
        /// With 3 total pages and a limit of 100, page 1 is awaited, then pages 2 and 3 run
        /// concurrently, returning up to 300 items. The bag keeps no page order, so the list order
        /// is not fixed.
        /// </summary>
        private async Task<List<T>> GetPagesAsync<T>(string uri, int limit, QueryString queryString, CancellationToken cancellationToken)
        {
            var results = new ConcurrentBag<T>();

            var totalPages = await GetPageAsync<T>(1, limit, uri, queryString, results, cancellationToken);

            // Covers a single page and also the 0 returned for an empty or missing first page,
            // which yields an empty list.
            if(totalPages <= 1)
                return results.ToList();

            var tasks = new List<Task>();

            for(var page = 2; page <= totalPages; page++)
            {
                var task = GetPageAsync<T>(page, limit, uri, queryString, results, cancellationToken);
                tasks.Add(task);
            }

            // If any page fails, WhenAll throws and the items already collected are not returned.
            await Task.WhenAll(tasks);

            return results.ToList();
        }

        /// <summary>
        /// Any token type other than exactly Bearer (ordinal comparison, case-sensitive) throws
        /// before the stored token changes, so the old session stays in place. An ExpiresIn of 3600
        /// sets the expiry one hour after DateTime.UtcNow.
        /// </summary>
        private void HandleLoginResponse(LoginResponse response)
        {
            if(!string.Equals(response.TokenType, Endpoint.TokenType))
                throw new AuthenticationException("Invalid token type: " + response.TokenType);

            token = response.AccessToken;
            tokenExpiry = DateTime.UtcNow + TimeSpan.FromSeconds(response.ExpiresIn);
        }

        /// <summary>
        /// DateTime subtraction ignores Kind, so the value is read as if it were UTC. The cast
        /// drops sub-millisecond parts; for example, 1970-01-01 00:00:01.5 gives 1500.
        /// </summary>
        private static long ToUnixTimeMilliseconds(DateTime date)
        {
            return (long)date.Subtract(epoch).TotalMilliseconds;
        }

        /// <summary>
        /// An expiry equal to the clock's current time still counts as valid.
        /// </summary>
        private void ValidateIsLoggedIn()
        {
            if(string.IsNullOrEmpty(token))
                throw new AuthenticationException("Not logged in.");

            if(tokenExpiry < clock())
                throw new AuthenticationException("Not logged in. Access token expired.");
        }

        /// <summary>
        /// Equal start and end times are rejected because the end must be strictly later.
        /// </summary>
        private static void ValidateTimeRange(DateTime startTime, DateTime endTime)
        {
            if(startTime < epoch)
                throw new ArgumentOutOfRangeException(nameof(startTime), $"Date must be at, or after {epoch}.");

            if(endTime < epoch)
                throw new ArgumentOutOfRangeException(nameof(endTime), $"Date must be at, or after {epoch}.");

            if(endTime <= startTime)
                throw new ArgumentOutOfRangeException(nameof(endTime), $"Date must be after the start time ({startTime}).");
        }

        /// <summary>
        /// Relative paths and constants used by the calls; entries containing {0} to {2} are
        /// string.Format templates.
        /// </summary>
        private static class Endpoint
        {
            public const string CheckPermissions = "/auth/permissions/:check";
            public const string GetApiTokenDetails = "/auth/apitoken/info";
            public const string GetDeviceWiFiInterfaceStats = "/devices/{0}/interfaces/wifi?startTime={1}&endTime={2}";
            public const string GetLocationTree = "/locations/tree";
            public const string ListDevices = "/devices";
            /// <summary>
            /// Page size sent as limit on every device page request.
            /// </summary>
            public const int ListDevicesLimit = 100;
            public const string SwitchAccount = "/account/:switch?id={0}";
            public const string TokenType = "Bearer";
            public const string ListExternalAccounts = "/account/external";
        }
    }

    /// <summary>
    /// Members are sent by name in the views query of ListDevicesAsync.
    /// </summary>
    public enum ListDevicesView
    {
        Basic,
        Detail,
        Status,
        Client,
        Location,
        Full
    }
}

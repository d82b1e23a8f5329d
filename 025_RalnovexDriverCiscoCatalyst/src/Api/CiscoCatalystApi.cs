/*
 * Reads device inventory, interface, BFD, tunnel, app-route and system status from a Cisco
 * Catalyst controller through an HttpClient that must have a base address, because every query
 * path is relative. Each public getter checks disposal and then calls QueryAsync. QueryAsync
 * fetches page after page through GetAsync and appends each page's Data until the page info
 * reports no more entries. GetAsync sends the request under the bulk or non-bulk rate policy. If
 * the Authenticator reads the body as unauthenticated, GetAsync reauthenticates once and repeats
 * the call. Session state lives in the Authenticator, which shares this client and the non-bulk
 * policy and which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Ralnovex.Driver.CiscoCatalyst.Api.Dto;
using Ralnovex.Driver.Policies;
using log4net;
using log4net.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;

namespace Ralnovex.Driver.CiscoCatalyst.Api
{
    /// <summary>
    /// Query, authenticate and logout methods throw ObjectDisposedException after Dispose. BaseUri
    /// and IsAuthenticated still answer after Dispose.
    /// </summary>
    internal sealed class CiscoCatalystApi : ICiscoCatalystApi
    {
        /// <summary>
        /// LogoutAsync takes its timeout as a parameter, so this five-second value applies only
        /// where a caller passes it in.
        /// </summary>
        public static readonly TimeSpan LogoutTimeout = TimeSpan.FromSeconds(5);

        readonly Authenticator authenticator;
        readonly HttpClient client;
        readonly string contextName;
        readonly ILog log;
        /// <summary>
        /// Receives the per-request log from the client extension and, when debug logging is on,
        /// trace-level dumps of each response body.
        /// </summary>
        readonly ILog requestLog;
        /// <summary>
        /// The interface, BFD and tunnel-statistics queries use the bulk policy. Every other query
        /// uses the non-bulk policy, which the Authenticator also uses.
        /// </summary>
        readonly AsyncPolicy<HttpResponseMessage> policyBulk;
        readonly AsyncPolicy<HttpResponseMessage> policyNonBulk;
        readonly JsonSerializerSettings serializerSettings;
        /// <summary>
        /// Set once by Dispose and never cleared, so a disposed instance cannot be revived.
        /// </summary>
        bool disposed;

        /// <summary>
        /// The client, both policies and the client's BaseAddress are required. A missing logger
        /// falls back to the "CiscoCatalystApi" logger, and contextName only labels log lines.
        /// </summary>
        public CiscoCatalystApi(string username, string password, HttpClient client, AsyncPolicy<HttpResponseMessage> policyNonBulk, AsyncPolicy<HttpResponseMessage> policyBulk, ILog log = null, string contextName = null)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            this.policyNonBulk = policyNonBulk ?? throw new ArgumentNullException(nameof(policyNonBulk));
            this.policyBulk = policyBulk ?? throw new ArgumentNullException(nameof(policyBulk));
            this.log = log ?? LogManager.GetLogger("CiscoCatalystApi");
            this.requestLog = LogManager.GetLogger("ApiRequestLog");
            this.contextName = contextName;

            // The Authenticator is built before the BaseAddress check below, so a client without a
            // base address still causes an ArgumentException, but only after this construction.
            authenticator = new Authenticator(username, password, this.policyNonBulk, client, contextName, this.log);

            if (client.BaseAddress == null)
            {
                throw new ArgumentException("The client does not have a base address", nameof(client));
            }

            // Used only for the indented debug dump in QueryAsync, not for reading response data.
            serializerSettings = new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Include,
            };
        }

        public Uri BaseUri => client.BaseAddress;

        public void Dispose()
        {
            // A second Dispose call returns here, so the Authenticator is disposed only once.
            if (disposed)
            {
                return;
            }

            authenticator.Dispose();

            disposed = true;
        }

        /// <summary>
        /// Reads the Authenticator's flag directly and does no disposal check.
        /// </summary>
        public bool IsAuthenticated => authenticator.isAuthenticated;

        public async Task<bool> AuthenticateAsync(CancellationToken cancellationToken = default)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(CiscoCatalystApi));
            }

            log.InfoFormat("Authenticating - Name: '{0}'", contextName);
            try
            {
                await authenticator.AuthenticateAsync(cancellationToken);
                log.InfoFormat("Authenticated - Name: '{0}'", contextName);
                return true;
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                string message = e.InnerException == null ? e.Message : e.InnerException.InnerException == null ? e.InnerException.Message : e.InnerException.InnerException.Message;
                log.WarnFormat("{0} - Name: '{1}'", message, contextName);

                return false;
            }
            catch (Exception e)
            {
                log.InfoFormat("authentication Error: {0} - Name: '{1}'", e.Message, contextName);
            }
            return false;
        }

        public Task<DeviceStatus[]> GetDevicesAsync(CancellationToken cancellationToken = default)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(CiscoCatalystApi));
            }

            return QueryAsync<DeviceStatus>("/dataservice/device", cancellationToken);
        }

        public async Task<IInterfaceStatus[]> GetVEdgeInterfacesAsync(CancellationToken cancellationToken = default)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(CiscoCatalystApi));
            }

            var interfaces = await QueryAsync<VEdgeInterfaceStatus>("/dataservice/data/device/state/Interface", cancellationToken, true);
            return interfaces.Cast<IInterfaceStatus>().ToArray();
        }

        public async Task<IInterfaceStatus[]> GetCEdgeInterfacesAsync(CancellationToken cancellationToken = default)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(CiscoCatalystApi));
            }

            var interfaces = await QueryAsync<CEdgeInterfaceStatus>("/dataservice/data/device/state/CEdgeInterface", cancellationToken, true);
            return interfaces.Cast<IInterfaceStatus>().ToArray();
        }

        public async Task<List<BFDSession>> GetBfdSessionsAsync(CancellationToken cancellationToken = default)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(CiscoCatalystApi));
            }

            var bfdSessions = await QueryAsync<BFDSession>("/dataservice/data/device/state/BFDSessions", cancellationToken, true);
            return bfdSessions.ToList();
        }

        public async Task<List<TunnelStatistics>> GetTunnelStatistics(string deviceId, CancellationToken cancellationToken = default)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(CiscoCatalystApi));
            }

            // deviceId is appended as the query value exactly as given, and a null deviceId yields
            // an empty value ("...?deviceId=").
            string url = "/dataservice/device/tunnel/statistics?deviceId=" + deviceId;
            var bfdSessions = await QueryAsync<TunnelStatistics>(url, cancellationToken, true);
            return bfdSessions.ToList();
        }

        public async Task<List<AppRouteStatistics>> GetAppRouteStatistics(string deviceId, CancellationToken cancellationToken = default)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(CiscoCatalystApi));
            }

            string url = "/dataservice/device/app-route/statistics?deviceId=" + deviceId;
            // Unlike tunnel statistics, app-route statistics go through the non-bulk policy.
            var appRouteStatistics = await QueryAsync<AppRouteStatistics>(url, cancellationToken);
            return appRouteStatistics.ToList();
        }

        public async Task<DeviceSystemStatus> GetDeviceStatus(string deviceId, CancellationToken cancellationToken = default)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(CiscoCatalystApi));
            }

            string url = "/dataservice/device/system/status?deviceId=" + deviceId;
            var stats = (await QueryAsync<DeviceSystemStatus>(url, cancellationToken)).ToList();
            // Exactly one row is required. Zero rows or several rows both raise FormatException
            // instead of returning a default.
            if (stats.Count != 1)
            {
                throw new FormatException("Device status contained the wrong number of results.");
            }

            return stats.First();
        }

        public async Task<IDictionary<string, InterfaceStats>> GetInterfaceStats(string deviceId, CancellationToken cancellationToken = default)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(CiscoCatalystApi));
            }

            string url = "/dataservice/device/interface?deviceId=" + deviceId;
            var sessions = await QueryAsync<InterfaceStats>(url, cancellationToken);

            // Keys compare case-insensitively, so two rows whose VDeviceDataKey differs only in
            // case make ToDictionary throw ArgumentException, and a null key throws as well.
            return sessions.ToDictionary(stats => stats.VDeviceDataKey, stats => stats, StringComparer.OrdinalIgnoreCase);
        }

        public async Task LogoutAsync(TimeSpan timeout)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(CiscoCatalystApi));
            }

            // The timeout cancels only the logout request. Every exception, including the
            // timeout's cancellation, is swallowed, so logout is best effort and never fails the
            // caller.
            using (var timeoutSource = new CancellationTokenSource(timeout))
            {
                try
                {
                    await authenticator.LogoutAsync(timeoutSource.Token);
                }
#pragma warning disable CC0004
                catch (Exception)
#pragma warning restore CC0004
                {
                }
            }
        }

        /// <summary>
        /// Gives one retry after a two-second wait, and only for AuthenticationException.
        /// Reauthentication runs before that retry, and its failure is logged and swallowed, so the
        /// second attempt still runs. If the session is still unauthenticated, that attempt's
        /// AuthenticationException propagates. Other failures are left to the rate policy inside
        /// client.GetAsync.
        /// </summary>
        async Task<string> GetAsync(Uri url, CancellationToken cancellationToken, bool isBulkCall = false)
        {
            string result = await Polly.Policy.Handle<AuthenticationException>()
                // 401 Unauthorized
                .WaitAndRetryAsync(
                    1,
                    retryCount => TimeSpan.FromSeconds(2),
                    async (exception, timespan, retryCount, context) =>
                    {
                        try
                        {
                            log.Info("Reauthenticating");
                            await authenticator.ReauthenticateAsync(cancellationToken);
                            log.Info("Reauthenticated");
                        }
                        catch (Exception e)
                        {
                            log.Info("Reauthentication failed: " + e.Message);
                        }
                    })
                .ExecuteAsync(
                    async ct =>
                    {
                        // The policy argument chooses which rate limit and retry rules this single
                        // HTTP call is held to.
                        var response = await client.GetAsync(url, isBulkCall ? policyBulk : policyNonBulk, contextName, requestLog, cancellationToken);

                        var responseText = await response.ReadContentAsync();
                        // Lost sessions are detected from the body text, not from the status code.
                        if (authenticator.IsUnauthenticatedResponse(responseText))
                        {
                            throw new AuthenticationException("Unauthorized: " + url);
                        }

                        return responseText;
                    },
                    cancellationToken);

            return result;
        }

        /// <summary>
        /// Stops when the response or its PageInfo is missing, EndId is null, or MoreEntries is
        /// false. Otherwise the next URI is the current one with startId set to EndId:
        /// "/dataservice/device" with EndId "42" becomes "/dataservice/device?startId=42", and a
        /// later page replaces that startId rather than adding a second one.
        /// </summary>
        static bool HasMorePages<T>(Uri uri, Response<T> response, out Uri nextUri)
        {
            nextUri = null;

            if (response == null || response.PageInfo?.EndId == null)
            {
                return false;
            }

            if (!response.PageInfo.MoreEntries)
            {
                return false;
            }

            nextUri = SetQueryString(uri, ("startId", response.PageInfo.EndId));
            return true;
        }

        async Task<T[]> QueryAsync<T>(string relativeUri, CancellationToken cancellationToken, bool isBulkCall = false)
        {
            var data = new List<T>();
            var uri = new Uri(relativeUri, UriKind.Relative);
            while (true)
            {
                // The relative path includes a base path under which all API requests are made, so we need to combine them. If the specified
                // requestUri aren't relative, it throws up its hands.
                string responseText = await GetAsync(uri, cancellationToken, isBulkCall);

                // An empty or literal null body deserializes to null, which ends paging with the
                // items gathered so far.
                var response = JsonConvert.DeserializeObject<Response<T>>(responseText);

                // Gated on the main log's debug level, but written to the request log at Trace
                // level. The body is parsed a second time only to indent it.
                if (log.IsDebugEnabled)
                {
                    var bodyJson = JsonConvert.DeserializeObject<JObject>(responseText, serializerSettings);
                    string formatted = JsonConvert.SerializeObject(bodyJson, Formatting.Indented, serializerSettings);
                    requestLog.Logger.Log(typeof(CiscoCatalystApi), Level.Trace, formatted, null);
                }

                if (response == null)
                {
                    break;
                }

                // A page whose Data is missing makes AddRange throw ArgumentNullException.
                data.AddRange(response.Data);

                if (!HasMorePages(uri, response, out var nextUri))
                {
                    break;
                }

                uri = nextUri;
            }

            return data.ToArray();
        }

        static Uri SetQueryString(Uri uri, params (string name, string value)[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
            {
                return uri;
            }

            var wasRelative = !uri.IsAbsoluteUri;

            if (wasRelative)
            {
                uri = new Uri(new Uri("https://localhost"), uri);
            }

            var builder = new UriBuilder(uri);
            var values = HttpUtility.ParseQueryString(uri.Query);

            foreach ((string name, string value) in parameters)
            {
                values[name] = value;
            }

            builder.Query = values.ToString();

            if (wasRelative)
            {
                return new Uri(builder.Uri.PathAndQuery, UriKind.Relative);
            }

            return builder.Uri;
        }
    }
}

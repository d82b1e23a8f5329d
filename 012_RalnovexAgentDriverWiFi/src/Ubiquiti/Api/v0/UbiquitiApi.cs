/*
 * Talks to a UniFi controller over HTTP through one client built in the constructor, and every
 * request runs through the supplied retry policy. AuthenticateAsync must run first: it logs in
 * and, on its first success, resolves the site name that the client and device queries put into
 * their URIs. Queries read the body, raise HttpException when the content can't be read or the
 * status fails, and deserialize a ResponseDto whose Data list is returned. Client and device lists
 * have duplicates logged at Info level and then removed with the matching equality comparer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.EqualityComparers;
using Ralnovex.Common.Adapters.Net.Http;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0
{
    public sealed class UbiquitiApi : IUbiquitiApi
    {
        /// <summary>
        /// Created once in the constructor and shared by every request. Its BaseAddress also turns
        /// relative URIs into the absolute ones used in log lines.
        /// </summary>
        private readonly IHttpClient client;
        private readonly ConnectionDetails connection;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILog log;
        private readonly AsyncPolicy<HttpResponseMessage> policy;
        private readonly UriBuilder uriBuilder;
        /// <summary>
        /// Null until AuthenticateAsync resolves it. Once set, it is kept for the life of the
        /// instance and never looked up again.
        /// </summary>
        private string apiSiteName;

        /// <summary>
        ///     Constructs a new instance of <see cref="UbiquitiApi" />.
        /// </summary>
        /// <param name="connection">Unifi controller connection details.</param>
        /// <param name="httpClientFactory">Factory method for html request initiation.</param>
        /// <param name="log">Optional logger. Will log errors to console by default.</param>
        /// <param name="policy">Http request retry policy.</param>
        /// <param name="ignoreCertErrors"><value>True</value> to continue with requests that have certificate errors.</param>
        public UbiquitiApi(ConnectionDetails connection, IHttpClientFactory httpClientFactory,
            AsyncPolicy<HttpResponseMessage> policy,
            ILog log = null, bool ignoreCertErrors = false)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            this.policy = policy ?? throw new ArgumentNullException(nameof(policy));
            // Falls back to a named log4net logger when none is passed.
            this.log = log ?? LogManager.GetLogger("IUbiquitiApi");
            uriBuilder = new UriBuilder();
            // Runs last because CreateHttpClient reads connection, httpClientFactory and
            // uriBuilder, which must already be assigned.
            client = CreateHttpClient(ignoreCertErrors);
        }

        /// <inheritdoc />
        public async Task AuthenticateAsync(CancellationToken cancellationToken)
        {
            // Every failure inside, including the AuthenticationExceptions thrown below, is
            // wrapped in a new AuthenticationException with the cause as its inner exception.
            try
            {
                var uri = uriBuilder.AuthenticateUri();
                var credentials = new Credentials { Username = connection.Username, Password = connection.Password };

                // The credentials go out as JSON. PostAsync masks the password in its debug lines.
                var response = await PostAsync(credentials, uri, cancellationToken).ConfigureAwait(false);

                log.DebugFormat("Authentication Return code: {0}", response.StatusCode);

                if (!response.IsSuccessStatusCode)
                {
                    throw new AuthenticationException(
                        $"Could not authenticate. Response return code: {response.StatusCode}");
                }

                // Get the 'real' site name from the api to use in all future queries.
                if (string.IsNullOrEmpty(apiSiteName))
                {
                    log.DebugFormat("Querying controller Sites to get real site name for: {0}", connection.SiteName);

                    var permissionsDto = await QuerySitesAsync(cancellationToken).ConfigureAwait(false);

                    // Matches the configured site case-insensitively against either a site's name
                    // or its description and keeps that site's name. For example, a configured
                    // 'Office' matches a site whose description is 'office' and yields its name.
                    // Only the first match is used.
                    apiSiteName = permissionsDto
                        .Where(s => s.Name.ToLower() == connection.SiteName.ToLower()
                                    || s.Description.ToLower() == connection.SiteName.ToLower())
                        .Select(s => s.Name)
                        .FirstOrDefault();

                    // When nothing matches, apiSiteName stays null, so the next AuthenticateAsync
                    // call queries the sites again.
                    if (string.IsNullOrEmpty(apiSiteName))
                    {
                        log.DebugFormat("Could not find Unifi controller site: {0}", connection.SiteName);

                        throw new AuthenticationException("Could not find Unifi controller site: " +
                                                          connection.SiteName);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AuthenticationException("Could not authenticate. An exception occurred.", ex);
            }
        }

        /// <inheritdoc />
        public Task LogoutAsync(CancellationToken cancellationToken)
        {
            var uri = uriBuilder.LogoutUri();

            // An empty string serializes to the JSON text "" and is posted as the body.
            return PostAsync(string.Empty, uri, cancellationToken);
        }

        /// <inheritdoc />
        public async Task<IList<ClientDto>> QueryClientsAsync(CancellationToken cancellationToken)
        {
            // Needs the site name resolved by a successful AuthenticateAsync call; before that,
            // apiSiteName is null.
            var uri = uriBuilder.ClientsUri(apiSiteName);

            // Duplicates are logged first. Distinct then keeps the first record of each equal
            // group, in the original order.
            var response = await QueryAsync<ClientDto>(uri, cancellationToken).ConfigureAwait(false);

            // Check for duplicate mac addresses in the client return
            LogDuplicates(response.Data, nameof(QueryClientsAsync), DuplicateClientEqualityComparer.Instance);

            // De-duplicate the client list
            return response.Data.Distinct(DuplicateClientEqualityComparer.Instance).ToList();
        }

        /// <inheritdoc />
        public async Task<IList<DeviceDto>> QueryDevicesAsync(CancellationToken cancellationToken)
        {
            var uri = uriBuilder.DevicesUri(apiSiteName);

            // Devices are de-duplicated by MAC only, so entries sharing a MAC collapse into the
            // first one even if their other fields differ.
            var response = await QueryAsync<DeviceDto>(uri, cancellationToken).ConfigureAwait(false);

            // Check for duplicate mac addresses in the device list
            LogDuplicates(response.Data, nameof(QueryDevicesAsync), DuplicateDeviceEqualityComparer.Instance);

            // De-duplicate the device list
            return response.Data.Distinct(DuplicateDeviceEqualityComparer.Instance).ToList();
        }

        /// <summary>
        /// Called only by AuthenticateAsync, to map the configured site to the controller's own
        /// site name.
        /// </summary>
        private async Task<IList<SiteDto>> QuerySitesAsync(CancellationToken cancellationToken)
        {
            var uri = uriBuilder.SitesUri();

            var response = await QueryAsync<SiteDto>(uri, cancellationToken).ConfigureAwait(false);

            return response.Data;
        }

        private IHttpClient CreateHttpClient(bool ignoreCertErrors)
        {
            // A MaxConcurrentRequests of 0 or less falls back to 25 connections per server.
            // Redirects are followed, and gzip or deflate bodies are decompressed.
            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = true,
                AutomaticDecompression = System.Net.DecompressionMethods.GZip |
                                         System.Net.DecompressionMethods.Deflate,
                MaxConnectionsPerServer = connection.MaxConcurrentRequests > 0 ? connection.MaxConcurrentRequests : 25
            };

            // Ignore any SSL errors such as key mismatch or expiration.
            if (ignoreCertErrors)
            {
                // The callback returns true for every certificate, so chain, name and expiry
                // errors no longer stop a request.
                handler.ServerCertificateCustomValidationCallback +=
                    (message, cert, chain, errors) =>
                        true; // overriding so no validation a largely no-op method
            }

            var httpClient = httpClientFactory.Create(handler);

            // A port of 0 or less becomes 8443; for example, Port 0 passes 8443 to BaseUri.
            httpClient.BaseAddress = uriBuilder.BaseUri(connection.Address, connection.Port > 0 ? connection.Port : 8443);

            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return httpClient;
        }

        private async Task<HttpResponseMessage> PostAsync(object dto, Uri uri, CancellationToken cancellationToken)
        {
            // The body is serialized once, but new StringContent is built inside the policy on
            // each attempt.
            var json = JsonConvert.SerializeObject(dto);
            var absoluteUri = ToAbsoluteUri(uri);

            // The URI is passed in the policy context under the key "URI". The reply is returned
            // whatever its status, so callers decide what a failure means.
            var response = await policy.ExecuteAsync(async context =>
            {
                // Any occurrence of the password in the JSON is replaced by '<secret>' in the log
                // line.
                log.DebugFormat("POST {0}\n\t{1}", absoluteUri, json.Replace(connection.Password, "<secret>"));

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                // The stopwatch times only the send, separately for each attempt.
                var reply = await client.PostAsync(uri, content, cancellationToken);
                stopWatch.Stop();

                // The length is logged as 0 when the content or its Content-Length header is
                // missing.
                log.DebugFormat("Reply {0}. {1} bytes in {2}\n\t{3}", absoluteUri,
                    reply.Content?.Headers?.ContentLength ?? 0, stopWatch.Elapsed,
                    json.Replace(connection.Password, "<secret>"));

                return reply;
            }, new Dictionary<string, object> { { "URI", uri } });

            return response;
        }

        private async Task<ResponseDto<T>> QueryAsync<T>(Uri uri, CancellationToken cancellationToken) where T : new()
        {
            // The query string is left out of this URI, which is used only for log and exception
            // text.
            var absoluteUri = ToAbsoluteUri(uri);

            var response = await policy.ExecuteAsync(async context =>
            {
                log.DebugFormat("GET {0}\n", absoluteUri);
                var stopWatch = new Stopwatch();

                stopWatch.Start();
                var reply = await client.GetAsync(uri, cancellationToken);
                stopWatch.Stop();

                log.DebugFormat("Reply {0}. {1} bytes in {2}\n", absoluteUri,
                    reply.Content?.Headers?.ContentLength ?? 0,
                    stopWatch.Elapsed);

                return reply;
            }, new Dictionary<string, object> { { "URI", uri } });

            // The status code is captured before the body is read, so both HttpExceptions below
            // can carry it.
            var statusCode = (int)response.StatusCode;

            string json;

            try
            {
                // A null Content throws, and the catch turns that into an HttpException carrying
                // the status code.
                json = response.Content != null
                    ? await response.Content.ReadAsStringAsync().ConfigureAwait(false)
                    : throw new Exception("Empty response content.");

                // At debug level the body is parsed and re-indented only for logging. The parse
                // needs a JSON object at the top level, so a non-object body also ends in the
                // HttpException.
                if (log.IsDebugEnabled)
                {
                    var settings = new JsonSerializerSettings
                        { DefaultValueHandling = DefaultValueHandling.Include };
                    var deserialized = JsonConvert.DeserializeObject<JObject>(json, settings);
                    var serialized = JsonConvert.SerializeObject(deserialized, Formatting.Indented, settings);
                    log.DebugFormat("GET: {0}\n Response: {1}", absoluteUri, serialized);
                }
            }
            catch (Exception ex)
            {
                throw new HttpException(statusCode, $"[{statusCode}] failed to read content from {absoluteUri}.", ex);
            }

            // The body is read before this check, so the message for a failed status includes the
            // controller's JSON.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpException(statusCode,
                    $"[{statusCode}] Query error for {absoluteUri}: '{json}'.");
            }

            // Deserializes the whole envelope; callers use only its Data list.
            var dto = ToDto<ResponseDto<T>>(json);

            return dto;
        }

        private static T ToDto<T>(string json)
        {
            var dto = JsonConvert.DeserializeObject<T>(json);

            return dto;
        }

        private Uri ToAbsoluteUri(Uri uri, bool includeQueryString = false)
        {
            // Relative URIs are resolved against the client's base address.
            var absoluteUri = new Uri(client.BaseAddress, uri);

            // By default GetLeftPart(Path) drops the query and fragment. For example, a relative
            // 'a/b?c=1' becomes the base plus 'a/b'.
            return !includeQueryString ? new Uri(absoluteUri.GetLeftPart(UriPartial.Path)) : absoluteUri;
        }

        private void LogDuplicates<T>(IEnumerable<T> objects, string callingMethod, IEqualityComparer<T> comparer)
        {
            // Returns early when Info logging is off, so the grouping cost is paid only when the
            // result can be logged.
            if (!log.IsInfoEnabled)
            {
                return;
            }

            // Groups with the given comparer and flattens every group of two or more. Each member
            // of a duplicate set is logged, so three equal records give three entries.
            var duplicates = objects
                .GroupBy(g => g, comparer)
                .Where(g => g.Count() > 1)
                .SelectMany(g => g.Select(x => x)).ToList();

            if (duplicates.Any())
            {
                var json = JsonConvert.SerializeObject(duplicates);

                log.InfoFormat("Possible duplicate found in {0}. Duplicates: {1}", callingMethod, json);
            }
        }
    }
}

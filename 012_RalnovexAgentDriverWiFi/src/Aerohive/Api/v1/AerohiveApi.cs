using Ralnovex.Agent.Driver.Common;
using Ralnovex.Driver.Meraki.Api.Common;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Devices;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Metrics;
using Ralnovex.Common.Adapters.Net.Http;
using Newtonsoft.Json;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Clients = Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Clients;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1
{
    /// <summary>
    ///     Aerohive API client.
    /// </summary>
    /// <remarks>
    ///     https://documentation.online.extremenetworks.com
    /// </remarks>
    public sealed class AerohiveApi : IAerohiveApi
    {
        /// <summary>
        ///     Another way to express rate limiting.
        /// </summary>
        private const HttpStatusCode tooManyRequests = (HttpStatusCode)429;

        /// <summary>
        ///     Maximum page size allowed by Aerohive for the client and device queries.
        /// </summary>
        private const int queryPageSize = 1000;

        /// <summary>
        ///     Retry policy for authentication.
        /// </summary>
        private readonly IAsyncPolicy authenticationRetryPolicy;

        /// <summary>
        ///     Used to synchronize the authentication status.
        /// </summary>
        private readonly SemaphoreSlim authenticationSemaphore;

        /// <summary>
        ///     OAuth2 credential to use to authenticate.
        /// </summary>
        private readonly OAuth2Credential oauth2Credential;

        /// <summary>
        ///     Factory of HTTP(S) connections to Aerohive API servers.
        /// </summary>
        private readonly IHttpClientFactory httpClientFactory;

        /// <summary>
        ///     Logger for HTTP requests and responses.
        /// </summary>
        private readonly log4net.ILog httpLog;

        /// <summary>
        ///     Logger.
        /// </summary>
        private readonly log4net.ILog log;

        /// <summary>
        ///     Retry policy for queries.
        /// </summary>
        private readonly IAsyncPolicy<HttpResponseMessage> queryRetryPolicy;

        /// <summary>
        ///     Current access credential issued by the API.
        /// </summary>
        /// <remarks>
        ///     This also acts as a flag to track whether we have already authenticated against the API server.
        /// </remarks>
        private AccessCredential accessCredential;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="oauth2Credential">OAuth2 credentials to authenticate with against the API server.</param>
        /// <param name="httpClientFactory">Factory of HTTP(S) connections to Aerohive API servers.</param>
        /// <param name="log">Logger.</param>
        /// <param name="httpLog">Logger for HTTP requests and responses.</param>
        public AerohiveApi(
            OAuth2Credential oauth2Credential,
            IHttpClientFactory httpClientFactory,
            log4net.ILog log = null,
            log4net.ILog httpLog = null)
        {
            // The OAuth2 credential is required because every request path reads it; the loggers
            // fall back to defaults when null.
            this.oauth2Credential = oauth2Credential ?? throw new ArgumentNullException(nameof(oauth2Credential));
            this.httpClientFactory = httpClientFactory;

            authenticationSemaphore = new SemaphoreSlim(1, 1);
            this.log = log ?? log4net.LogManager.GetLogger(typeof(AerohiveApi));
            // HTTP traffic goes to the main logger unless a separate logger is given.
            this.httpLog = httpLog ?? this.log;
            authenticationRetryPolicy = CreateAuthenticationRetryPolicy();
            queryRetryPolicy = CreateQueryRetryPolicy();
        }

        /// <summary>
        ///     Queries client information.
        /// </summary>
        /// <param name="id">Client id.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>
        ///     Task to await.
        /// </returns>
        public async Task<Clients.ClientDetailsResponse> QueryClientAsync(long id, CancellationToken cancellationToken)
        {
            log.DebugFormat("Querying client detail. Id: {0}", id);

            AerohiveDto<Clients.ClientDetailsResponse> result = await QueryAsync<Clients.ClientDetailsResponse>(
                credential => Endpoints.GetClientUri(id, credential), cancellationToken);
            Clients.ClientDetailsResponse client = result.Data;
            // The API may answer successfully without data, so a missing client is logged and null
            // is returned.
            if (client != null)
            {
                log.DebugFormat("Retrieved client detail. Id: {0} HostName: {1} RadioChannel: {2} MAC: {3}", id,
                    client.HostName, client.RadioChannel, client.ClientMac);
            }
            else
            {
                log.DebugFormat("Could not retrieve client detail: {0}", id);
            }

            return client;
        }

        /// <summary>
        ///     Queries client information.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>
        ///     Task to await.
        /// </returns>
        public async Task<IEnumerable<Clients.ListClientsResponse>> QueryClientsAsync(CancellationToken cancellationToken)
        {
            log.Debug("Querying client list.");

            AerohiveDto<Clients.ListClientsResponse[]> result = await QueryListAsync<Clients.ListClientsResponse>(
                Endpoints.GetClientsUri, queryPageSize, cancellationToken);
            // A null data field becomes an empty array, so callers never receive null.
            Clients.ListClientsResponse[] clients = result.Data ?? new Clients.ListClientsResponse[0];
            log.DebugFormat("Retrieved client list. Count={0}", clients.Length);

            return clients;
        }

        /// <summary>
        ///     Queries device metrics information.
        /// </summary>
        /// <param name="id">Device id.</param>
        /// <param name="metricType">Metric type.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>
        ///     Task to await.
        /// </returns>
        public async Task<DeviceMetricsResponse> QueryDeviceMetricsAsync(
            long id, MetricType metricType, CancellationToken cancellationToken)
        {
            AerohiveDto<DeviceMetricsResponse> result = await QueryAsync<DeviceMetricsResponse>(
                credential => Endpoints.GetDeviceMetricsUri(id, metricType, credential), cancellationToken);
            return result.Data;
        }

        /// <summary>
        ///     Queries device information.
        /// </summary>
        /// <param name="id">Device id.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>
        ///     Task to await.
        /// </returns>
        public async Task<DeviceDetailsResponse> QueryDeviceAsync(long id, CancellationToken cancellationToken)
        {
            AerohiveDto<DeviceDetailsResponse> result = await QueryAsync<DeviceDetailsResponse>(
                credential => Endpoints.GetDeviceUri(id, credential), cancellationToken);
            return result.Data;
        }

        /// <summary>
        ///     Queries device information.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>
        ///     Task to await.
        /// </returns>
        public async Task<IEnumerable<ListDevicesResponse>> QueryDevicesAsync(CancellationToken cancellationToken)
        {
            AerohiveDto<ListDevicesResponse[]> result = await QueryListAsync<ListDevicesResponse>(
                Endpoints.GetDevicesUri, queryPageSize, cancellationToken);
            // Data from QueryListAsync is never null, since it is always built from the merged
            // pages.
            return result.Data.ToList();
        }

        private Task<AccessCredential> AuthenticateAsync(CancellationToken cancellationToken)
        {
            // A user name of "token", in any letter case, selects the static token path. It skips
            // the semaphore and the cache and parses the password again on every query.
            if (string.Equals(oauth2Credential.User, "token", StringComparison.OrdinalIgnoreCase))
            {
                AccessCredential accessCredential = ToAccessCredential(oauth2Credential);
                return Task.FromResult(accessCredential);
            }

            return AuthenticateLegacyAsync(cancellationToken);
        }

        private static AccessCredential ToAccessCredential(OAuth2Credential credential)
        {
            // The password must hold exactly three space-separated parts: access token, numeric
            // owner id and absolute VPC URL. Runs of spaces are collapsed, so extra spacing
            // between the parts is accepted.
            string[] tokenParts = credential.Password.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokenParts.Length != 3)
            {
                throw new AuthenticationException(
                    "Supplied token information is not in the correct format. Password should be: [access_token] [owner_id] [vpc_url]");
            }

            string accessToken = tokenParts[0];
            if (!long.TryParse(tokenParts[1], out long ownerId))
            {
                throw new AuthenticationException(
                    "Supplied token information is not in the correct format: Owner ID is not valid. Password should be: [access_token] [owner_id] [vpc_url]");
            }

            string vpcUrl = tokenParts[2];
            if (!Uri.IsWellFormedUriString(vpcUrl, UriKind.Absolute))
            {
                throw new AuthenticationException(
                    "Supplied token information is not in the correct format: VPC URL is not valid. Password should be: [access_token] [owner_id] [vpc_url]");
            }

            // A static token has no refresh flow, so the access token doubles as the refresh token
            // and the expiry is set far in the future.
            return new AccessCredential
            {
                AccessToken = accessToken,
                ExpireAt = new DateTime(2050, 1, 1),
                RefreshToken = accessToken,
                OwnerId = ownerId,
                VhmId = string.Empty,
                VpcUrl = tokenParts[2]
            };
        }

        /// <summary>
        ///     Authenticates against the API using OAuth2.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>
        ///     Task to await.
        /// </returns>
        private async Task<AccessCredential> AuthenticateLegacyAsync(CancellationToken cancellationToken)
        {
            log.Debug("Authenticating");

            // The semaphore lets one caller at a time check and replace the shared credential, so
            // concurrent queries near expiry trigger a single OAuth2 exchange instead of one each.
            await authenticationSemaphore.WaitAsync(cancellationToken);

            try
            {
                if (accessCredential != null)
                {
                    TimeSpan tokenExpiration = accessCredential.ExpireAt - DateTime.UtcNow;
                    log.DebugFormat("Already authenticated against Aerohive. Token expires in: {0}", tokenExpiration);
                    // A credential is reused only while more than one hour of validity remains;
                    // inside that margin it is renewed, so a query never starts with a token that
                    // could lapse mid-request.
                    if (tokenExpiration > TimeSpan.FromHours(1))
                    {
                        return accessCredential;
                    }

                    log.Debug("Token is about to expire. Re-authenticating.");
                }

                // The authorization code and the token exchange are retried together, because a
                // failed exchange needs a fresh code. The retry only covers
                // AuthenticationException, and after the third retry the exception reaches the
                // caller.
                accessCredential = await authenticationRetryPolicy.ExecuteAsync(async () =>
                {
                    string authorizationCode = await GetAuthorizationCodeAsync(cancellationToken);
                    IEnumerable<AccessCredential> credentials =
                        await GetAccessTokenAsync(authorizationCode, cancellationToken);
                    // First throws if the response holds no credentials, and that exception is not
                    // retried by the authentication policy.
                    return credentials.First();
                });

                return accessCredential;
            }
            catch (Exception exception)
            {
                log.Error(exception);
                throw;
            }
            finally
            {
                // Release runs in finally, so a failed or cancelled sign-in never leaves the
                // semaphore held and blocks later queries.
                authenticationSemaphore.Release();
            }
        }

        /// <summary>
        ///     Creates an HTTP client to query the API.
        /// </summary>
        /// <param name="includeClientHeaders">Whether to include OAuth2 client headers.</param>
        /// <param name="credential">Optional API credential to use in the API call.</param>
        /// <returns>
        ///     The new client.
        /// </returns>
        private IHttpClient CreateClient(bool includeClientHeaders, IApiCredential credential = null)
        {
            HttpClientHandler handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                AllowAutoRedirect = false
            };

            // The logging handler is added only when HTTP debug logging is on, so request and
            // response bodies are not logged otherwise.
            IHttpClient httpClient = httpLog.IsDebugEnabled ? httpClientFactory.Create(new LoggingHandler(httpLog, handler)) : httpClientFactory.Create(handler);
            httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));

            if (includeClientHeaders)
            {
                // Add client credentials to the request headers
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-AH-API-CLIENT-ID", oauth2Credential.ClientId);
                // Every request with client headers sends the client id and secret as plain
                // headers, so these values appear in any HTTP debug log of the request headers.
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-AH-API-CLIENT-SECRET", oauth2Credential.ClientSecret);
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation(
                    "X-AH-API-CLIENT-REDIRECT-URI", oauth2Credential.RedirectUri);
            }

            if (credential != null)
            {
                httpClient.DefaultRequestHeaders.Authorization = credential.GetAuthenticationHeader();
            }

            return httpClient;
        }

        /// <summary>
        ///     Creates a retry policy used for the authentication.
        /// </summary>
        /// <returns>
        ///     The new policy.
        /// </returns>
        private IAsyncPolicy CreateAuthenticationRetryPolicy()
        {
            return Policy
                .Handle<AuthenticationException>()
                .WaitAndRetryAsync(3, attempt => TimeSpan.FromSeconds(1));
        }

        /// <summary>
        ///     Creates a retry policy used for queries.
        /// </summary>
        /// <returns>
        ///     The new policy.
        /// </returns>
        /// <remarks>
        ///     If queried too frequently, the Aerohive server will return an HTTP Status Code of 429 (Too Many Requests).
        ///     We retry forever (until the cancellation is raised) using an exponentially increasing delay.
        /// </remarks>
        private IAsyncPolicy<HttpResponseMessage> CreateQueryRetryPolicy()
        {
            return Policy
                .HandleResult<HttpResponseMessage>(response =>
                    response.StatusCode == tooManyRequests)
                .WaitAndRetryForeverAsync(attempt =>
                {
                    // The delay doubles per attempt starting at half a second: attempts 1, 2, 3
                    // and 4 wait 500 ms, 1 s, 2 s and 4 s. Only the cancellation token ends the
                    // waiting.
                    TimeSpan delay = TimeSpan.FromMilliseconds(Math.Pow(2, attempt - 1) * 500);
                    httpLog.Debug($"Throttled. Waiting {delay} before retrying request.");
                    return delay;
                });
        }

        /// <summary>
        ///     Queries an access token from the API.
        /// </summary>
        /// <param name="authorizationCode">The authorization code.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>
        ///     The access tokens.
        /// </returns>
        private async Task<IEnumerable<AccessCredential>> GetAccessTokenAsync(string authorizationCode, CancellationToken cancellationToken)
        {
            using (IHttpClient client = CreateClient(true))
            {
                Dictionary<string, string> postBodyDictionary = new Dictionary<string, string>
                {
                    { "authCode", authorizationCode },
                    { "redirectUri", oauth2Credential.RedirectUri }
                };

                FormUrlEncodedContent content = new FormUrlEncodedContent(postBodyDictionary);
                Uri requestUri = Endpoints.GetAccessTokenUri();
                log.DebugFormat("Requesting access token: {0}", requestUri);

                HttpResponseMessage response = await client.PostAsync(requestUri, content, cancellationToken);
                log.DebugFormat("Requesting access token returned: {0}", response.StatusCode);

                // Any status other than 200 OK is reported as an AuthenticationException, so the
                // authentication policy retries it.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new AuthenticationException(
                        "OAuth2 authentication failed. Could not obtain access token: " + response.StatusCode);
                }

                string json = await response.Content.ReadAsStringAsync();
                AerohiveDto<Dictionary<string, AccessCredential>> accessCredential =
                    ToDto<Dictionary<string, AccessCredential>>(json);
                log.Debug("Obtained access token.");

                // The token response is a map of credentials; only its values are returned, and
                // the caller uses the first one.
                return accessCredential.Data.Values.ToList();
            }
        }

        /// <summary>
        ///     Queries an OAuth2 authorization code from the API.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>
        ///     The authorization code.
        /// </returns>
        private async Task<string> GetAuthorizationCodeAsync(CancellationToken cancellationToken)
        {
            // The authorize request carries the OAuth2 credential as its Authorization header but
            // no client headers; the token exchange below sends the client headers but no
            // Authorization header.
            using (IHttpClient client = CreateClient(false, oauth2Credential))
            {
                Uri requestUri = Endpoints.GetAuthorizeUri(oauth2Credential);
                log.DebugFormat("Requesting authorization code: {0}", requestUri);

                // Disable auto redirect because it removes the Authorization header and transforms the request to a GET.
                HttpResponseMessage response = await client.GetAsync(requestUri, cancellationToken);
                log.DebugFormat("Authorize request returned status code: {0}.", response.StatusCode);

                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    AerohiveDto<AerohiveDto<object>> wrappedError =
                        JsonConvert.DeserializeObject<AerohiveDto<AerohiveDto<object>>>(content);
                    // The error body nests one Aerohive envelope inside another, so the message is
                    // read from the outer Error, or from the inner Error when the outer one is absent.
                    string errorMessage = wrappedError?.Error?.Message ?? wrappedError?.Data?.Error?.Message;
                    string message = errorMessage != null
                        ? "Outh2 authentication failed: " + errorMessage
                        : "Oath2 authentication failed.";
                    throw new AuthenticationException(message);
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    log.Debug("OAuth2 authentication failed. Incorrect user or password.");
                    throw new AuthenticationException("OAuth2 authentication failed. Incorrect user or password.");
                }

                // The authorization code arrives only in the Location header of a 302 Found.
                // Because redirects are disabled in CreateClient, that response is seen here
                // instead of being followed.
                if (response.StatusCode != HttpStatusCode.Found)
                {
                    log.Debug("OAuth2 authentication failed. Authorise request not redirected.");
                    throw new AuthenticationException("OAuth2 authentication failed. Authorise request not redirected.");
                }

                if (response.Headers.Location == null)
                {
                    log.Debug("OAuth2 authentication failed. Missing redirect URL.");
                    throw new AuthenticationException("OAuth2 authentication failed. Missing redirect URL.");
                }

                string query = response.Headers.Location.Query;
                System.Collections.Specialized.NameValueCollection queryParameters = HttpUtility.ParseQueryString(query);
                // The code is taken from the query string of the redirect target; a missing "code"
                // parameter counts as a failed sign-in and is retried by the authentication
                // policy.
                string authCode = queryParameters["code"];
                if (authCode == null)
                {
                    throw new AuthenticationException("OAuth2 authentication failed. Missing authorization code.");
                }

                return authCode;
            }
        }

        /// <summary>
        ///     Queries single entity from the API.
        /// </summary>
        /// <typeparam name="T">The response data type.</typeparam>
        /// <param name="uriBuilder">Builds the request URL from a valid access credential.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>
        ///     Task to await.
        /// </returns>
        private async Task<AerohiveDto<T>> QueryAsync<T>(
            Func<AccessCredential, Uri> uriBuilder,  CancellationToken cancellationToken)
        {
            AccessCredential credential = await AuthenticateAsync(cancellationToken);
            using (IHttpClient httpClient = CreateClient(true, credential))
            {
                Uri requestUri = uriBuilder(credential);

                HttpResponseMessage response = await httpClient.GetAsync(requestUri, cancellationToken);

                string contents;
                try
                {
                    // A body that cannot be read is replaced with empty text, so an error status
                    // is still reported with its status code.
                    contents = response.Content != null ? await response.Content.ReadAsStringAsync() : string.Empty;
                }
                catch (Exception)
                {
                    contents = string.Empty;
                }

                // Single-entity queries use no throttling policy, so a 429 here fails straight
                // away with an HttpException.
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpException((int)response.StatusCode,
                        $"[{(int)response.StatusCode}] Query error for {requestUri}: '{contents}'.");
                }

                // ToDto throws AerohiveException when the body holds an error object, even on a
                // success status.
                AerohiveDto<T> result = ToDto<T>(contents);

                return result;
            }
        }

        /// <summary>
        ///     Queries a list of entities from the API.
        /// </summary>
        /// <typeparam name="T">The response data type.</typeparam>
        /// <param name="uriBuilder">Builds the request URL from a valid access credential.</param>
        /// <param name="pageSize">Page size.</param>
        /// <param name="cancellationToken">The cancellation token to use.</param>
        /// <returns>
        ///     Task to await.
        /// </returns>
        private async Task<AerohiveDto<T[]>> QueryListAsync<T>(
            Func<AccessCredential, Uri> uriBuilder,
            int pageSize,
            CancellationToken cancellationToken)
        {
            AccessCredential credential = await AuthenticateAsync(cancellationToken);
            using (IHttpClient httpClient = CreateClient(true, credential))
            {
                bool done = false;
                int page = 0;
                // The base URL is built once from the credential fetched before the loop, so every
                // page of one listing uses the same credential even if it nears expiry during a
                // long listing.
                Uri requestUri = uriBuilder(credential);
                List<AerohiveDto<T[]>> results = new List<AerohiveDto<T[]>>();
                while (!done)
                {
                    Uri pageUri = requestUri
                        .SetQueryParameter("page", page.ToString())
                        .SetQueryParameter("pageSize", pageSize.ToString());

                    // Only a 429 response is retried, forever and with a doubling delay, so a
                    // throttled page is fetched again rather than skipped; any other failure
                    // status falls through to the check below and aborts the whole listing.
                    HttpResponseMessage response = await queryRetryPolicy.ExecuteAsync(() => httpClient.GetAsync(pageUri, cancellationToken));
                    string responseContent = await response.Content.ReadAsStringAsync();
                    string json = responseContent;

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpException(
                            (int)response.StatusCode,
                            $"[{(int)response.StatusCode}] Query error for {pageUri}: '{json}'.");
                    }

                    AerohiveDto<T[]> result = ToDto<T[]>(json);
                    // Paging stops at the first page with no items, so the loop always issues one
                    // more request than there are non-empty pages. For example, 2,500 items at a
                    // page size of 1000 take pages 0, 1 and 2 and then an empty page 3.
                    if (result.Pagination.CountInPage > 0)
                    {
                        results.Add(result);
                        page++;
                    }
                    else
                    {
                        done = true;
                    }
                }

                // The pages are merged into one DTO whose pagination describes the combined list,
                // so callers see a single page starting at offset 0 with count and total both
                // equal to the merged length.
                T[] list = results.SelectMany(result => result.Data).ToArray();
                AerohiveDto<T[]> response1 = new AerohiveDto<T[]>
                {
                    Data = list,
                    Pagination = new PaginationInfo { CountInPage = list.Length, Offset = 0, TotalCount = list.Length }
                };
                return response1;
            }
        }

        /// <summary>
        ///     Converts a JSON response body into a DTO object or raises an exception if an error was detected by the Aerohive
        ///     API.
        /// </summary>
        /// <typeparam name="T">DTO type.</typeparam>
        /// <param name="json">JSON body.</param>
        /// <returns>
        ///     The DTO.
        /// </returns>
        private static AerohiveDto<T> ToDto<T>(string json)
        {
            AerohiveDto<T> result = JsonConvert.DeserializeObject<AerohiveDto<T>>(json);
            // An error object in the body raises AerohiveException whatever the HTTP status was.
            if (result.Error != null)
            {
                throw new AerohiveException(result.Error, "Error querying devices", null);
            }

            return result;
        }
    }
}

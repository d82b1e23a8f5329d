/*
 * Client for the server's JSON-RPC endpoint. Each Get method builds a request DTO carrying the
 * admin domain and the current session, then hands it to RequestAsync. RequestAsync serializes the
 * DTO and POSTs it to the HttpClient's base address while holding a semaphore slot. It then passes
 * the raw body through ResponseInterceptor when one is set, deserializes it and throws on the
 * first reported error. LoginAsync must complete first, because it stores the session token that
 * the other requests read; LogoutAsync sends that token and then clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Fortinet.Api.Dto;
using log4net;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Ralnovex.Driver.Fortinet.Api {
    /// <summary>
    /// Each request captures the session when its DTO is built. Calls must start after LoginAsync
    /// completes to carry the token, and requests already built keep the old value.
    /// </summary>
    public sealed class FortinetApi : IFortinetApi {
        /// <summary>
        /// Default for concurrentRequests: at most 20 calls are between WaitAsync and Release at
        /// once.
        /// </summary>
        public const int DefaultConcurrency = 20;
        private readonly string adminDomain;
        private readonly HttpClient httpClient;
        private readonly string password;
        private readonly SemaphoreSlim requestSemaphore;
        private readonly string username;
        /// <summary>
        /// Incremented atomically per request, so concurrent calls get distinct ids; the first call
        /// gets 1, and the id is used only to correlate log lines.
        /// </summary>
        private long contextId;
        private string session;

        public FortinetApi(
            string username,
            string password,
            string adminDomain,
            HttpClient httpClient,
            int concurrentRequests = DefaultConcurrency) {
            this.username = username ?? throw new ArgumentNullException(nameof(username));
            this.password = password ?? throw new ArgumentNullException(nameof(password));
            this.adminDomain = adminDomain ?? throw new ArgumentNullException(nameof(adminDomain));
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            // SemaphoreSlim rejects a maximum count of zero or less, so the argument is checked
            // here to report the error under its own name.
            if (concurrentRequests <= 0)
                throw new ArgumentOutOfRangeException(nameof(concurrentRequests), concurrentRequests,
                    "concurrentRequests must be > 0.");

            // The initial and maximum counts match, so up to concurrentRequests callers enter at
            // once and later callers wait.
            requestSemaphore = new SemaphoreSlim(concurrentRequests, concurrentRequests);
        }

        public Uri BaseUri => httpClient.BaseAddress;
        /// <summary>
        /// When set, it receives the expected response type and the raw body, and the JSON it
        /// returns is deserialized instead. It runs after the semaphore slot is released.
        /// </summary>
        public Func<Type, string, string> ResponseInterceptor { get; set; }

        public async Task<AvailableInterfacesResponse> GetAvailableInterfacesAsync(
            string device,
            string vdom,
            IQueryFilter filter = null,
            int timeout = 60,
            CancellationToken cancellationToken = default) {
            // Without a filter, only WAN-role interfaces of vdom are requested; a supplied filter
            // replaces that, so vdom then has no effect.
            filter = filter ?? new AvailableInterfacesFilter(false, vdom);
            var r = new AvailableInterfacesRequest(adminDomain, device, session, filter, timeout);
            return await RequestAsync<AvailableInterfacesResponse>(r, cancellationToken);
        }

        public async Task<CpuUtilizationResponse> GetCpuUtilizationAsync(string device, string vdom,
            CancellationToken cancellationToken = default) {
            var filter = new VdomFilter(vdom);
            var r = new CpuUtilizationRequest(adminDomain, device, session, filter);
            return await RequestAsync<CpuUtilizationResponse>(r, cancellationToken);
        }


        public async Task<WanProfileByDeviceResponse> GetWanProfileByDeviceAsync(string device, string vdom,
            CancellationToken cancellationToken = default) {
            // This request takes the normalized vdom string directly, with no filter object and no
            // admin domain.
            vdom = VdomFilter.FormatVdom(vdom);
            var r = new WanProfileByDeviceRequest(device, vdom, session);
            return await RequestAsync<WanProfileByDeviceResponse>(r, cancellationToken);
        }

        public async Task<DeviceWanHealthCheckResponse> GetDeviceWanHealthCheckAsync(
            string device,
            string vdom,
            IQueryFilter filter = null,
            int timeout = 60,
            CancellationToken cancellationToken = default) {
            // A caller's filter takes precedence, and vdom is then unused.
            IQueryFilter deviceFilter = filter ?? new VdomFilter(vdom);
            var r = new DeviceWanHealthCheckRequest(adminDomain, device, session, deviceFilter, timeout);
            return await RequestAsync<DeviceWanHealthCheckResponse>(r, cancellationToken);
        }
        
        public async Task<DeviceWanHealthCheckResponse> GetDeviceWanHealthCheckAsync(
            IEnumerable<string> devices,
            IQueryFilter filter = null,
            int timeout = 60,
            CancellationToken cancellationToken = default) {
            // A null filter is passed through here, whereas the single-device overload substitutes
            // a VdomFilter.
            var r = new DeviceWanHealthCheckRequest(adminDomain, devices, session, filter, timeout);
            return await RequestAsync<DeviceWanHealthCheckResponse>(r, cancellationToken);
        }

        public async Task<DevicesResponse> GetDevicesAsync(CancellationToken cancellationToken = default) {
            var r = new DevicesRequest(adminDomain, session);
            return await RequestAsync<DevicesResponse>(r, cancellationToken);
        }

        public async Task<SystemInterfacesResponse> GetSystemInterfacesAsync(string device, string vdom,
            CancellationToken cancellationToken = default) {
            var filter = new VdomFilter(vdom);
            var r = new SystemInterfacesRequest(adminDomain, device, session, filter);
            return await RequestAsync<SystemInterfacesResponse>(r, cancellationToken);
        }

        public async Task<VirtualWanMembersResponse> GetVirtualWanMembersAsync(string device, string vdom,
            CancellationToken cancellationToken = default) {
            var filter = new VdomFilter(vdom);
            var r = new VirtualWanMembersRequest(adminDomain, device, session, filter);
            return await RequestAsync<VirtualWanMembersResponse>(r, cancellationToken);
        }

        public async Task<VpnIpsecInterfacesResponse> GetVpnIpsecInterfacesAsync(string device, string vdom,
            CancellationToken cancellationToken = default) {
            var filter = new VdomFilter(vdom);
            var r = new VpnIpsecInterfacesRequest(adminDomain, device, session, filter);
            return await RequestAsync<VpnIpsecInterfacesResponse>(r, cancellationToken);
        }

        public async Task<WanProfilesResponse> GetWanProfilesAsync(CancellationToken cancellationToken = default) {
            var r = new WanProfilesRequest(adminDomain, session);
            return await RequestAsync<WanProfilesResponse>(r, cancellationToken);
        }

        public async Task<WanProfileHealthCheckResponse> GetWanProfileHealthCheckAsync(string profileName, string vdom,
            CancellationToken cancellationToken = default) {
            var filter = new VdomFilter(vdom);
            // In this request's constructor the filter comes before the session, unlike the other
            // request types.
            var r = new WanProfileHealthCheckRequest(adminDomain, profileName, filter, session);
            return await RequestAsync<WanProfileHealthCheckResponse>(r, cancellationToken);
        }

        public async Task<LoginResponse> LoginAsync(CancellationToken cancellationToken = default) {
            var r = new LoginRequest(username, password);
            var response = await RequestAsync<LoginResponse>(r, cancellationToken);
            // Set only after RequestAsync returns without throwing, so a failed login keeps the
            // previous session.
            session = response.Session;
            return response;
        }

        public async Task<LogoutResponse> LogoutAsync(CancellationToken cancellationToken = default) {
            var r = new LogoutRequest(session);
            var response = await RequestAsync<LogoutResponse>(r, cancellationToken);
            // Cleared only on success; if logout throws, the old token stays set and later
            // requests still send it.
            session = null;
            return response;
        }

        /// <summary>
        /// Disposes only the semaphore; the HttpClient passed to the constructor is not disposed
        /// here.
        /// </summary>
        public void Dispose() {
            requestSemaphore?.Dispose();
            log.Info($"Disposed {nameof(FortinetApi)}");
        }

        /// <summary>
        /// A JSON null body deserializes to null, which HandleResponse then rejects.
        /// </summary>
        private static T Deserialize<T>(string responseJson) where T : IResponseDto {
            var response = JsonConvert.DeserializeObject<T>(responseJson);
            return response;
        }

        private long GetContextId() {
            return Interlocked.Increment(ref contextId);
        }

        /// <summary>
        /// Reading a failed response's body is best effort: any exception becomes an empty string,
        /// so the status error is still thrown.
        /// </summary>
        private static async Task<string> GetErrorResponse(HttpResponseMessage response, long requestId) {
            try {
                return await ReadContentAsync(response, requestId);
            }
            catch (Exception) {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only the first error is raised. Its message is prefixed with the request's full type
        /// name, namespace included, and its code becomes the exception's ErrorCode.
        /// </summary>
        private static void HandleResponse(object request, IResponseDto response) {
            if (response == null) throw new InvalidOperationException($"No response");

            var errors = response.GetErrors();
            if (errors.Count == 0) return;

            var error = errors.First();
            var requestType = request.GetType();
            throw new FortinetApiException($"{requestType}: {error.Message}", error.Code);
        }

        /// <summary>
        /// JSON is built only when debug logging is enabled, and secrets are masked before anything
        /// is written.
        /// </summary>
        private static void LogDto(long requestId, string prefix, object dto) {
            if (log.IsDebugEnabled) {
                var json = JsonConvert.SerializeObject(dto, Formatting.Indented);
                json = sessionRegex.Replace(json, "\"session\": \"[hidden]\"");
                json = passwordRegex.Replace(json, "\"passwd\": \"[hidden]\"");

                log.DebugFormat("[{0}] {1}:\n{2}", requestId, prefix, json);
            }
        }

        private static async Task<string> ReadContentAsync(HttpResponseMessage response, long requestId) {
            try {
                log.DebugFormat("Reading content: {0}", requestId);
                var content = await response.Content.ReadAsStringAsync();
                return content;
            }
            finally {
                log.DebugFormat("Read content: {0}", requestId);
            }
        }

        private async Task<T> RequestAsync<T>(Request dto, CancellationToken cancellationToken)
            where T : IResponseDto {
            // The same id tags every log line of this call, including the content reads.
            var requestId = GetContextId();
            // Indented only under debug logging, so normal traffic sends compact JSON.
            var jsonFormat = log.IsDebugEnabled ? Formatting.Indented : Formatting.None;
            var requestBody = JsonContent.Serialize(dto, jsonFormat);

            // An empty relative URI makes the POST go to the HttpClient's BaseAddress itself, the
            // /jsonrpc endpoint set up by HttpClientFactory.
            var request = new HttpRequestMessage(HttpMethod.Post,
                string.Empty) {Content = new JsonContent(requestBody)};
            // Acquired before the try block, so the finally releases only a slot that was actually
            // taken; cancellation while waiting throws with no slot held.
            await requestSemaphore.WaitAsync(cancellationToken);

            string responseBody;

            try {
                LogDto(requestId, "Request", dto);
                using (var response = await httpClient.SendAsync(request, cancellationToken)) {
                    // A non-success HTTP status throws with the status code and whatever body
                    // could be read. Errors reported inside a successful body are checked later by
                    // HandleResponse.
                    if (!response.IsSuccessStatusCode) {
                        var error = await GetErrorResponse(response, requestId);
                        var statusCode = response.StatusCode;
                        throw new InvalidOperationException($"({statusCode})\n{error}");
                    }

                    responseBody = await ReadContentAsync(response, requestId);
                }
            }
            finally {
                // Released once the body is read or the call has failed, so interception,
                // deserialization and error checks do not hold a slot.
                requestSemaphore.Release();
            }

            if (ResponseInterceptor != null) {
                responseBody = ResponseInterceptor(typeof(T), responseBody);
            }

            // The response is logged before it is checked, so error responses also reach the debug
            // log. HandleResponse then throws on the first error or on a null result.
            var result = Deserialize<T>(responseBody);
            LogDto(requestId, "Response", result);
            HandleResponse(dto, result);
            return result;
        }


        /// <summary>
        /// All instances share the logger named "ApiRequestLog", so logging configuration refers to
        /// that name.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger("ApiRequestLog");

        /// <summary>
        /// Masks the whole quoted passwd value and steps over backslash escapes, so "passwd":
        /// "a\"b" is replaced entirely rather than cut off at the escaped quote.
        /// </summary>
        private static readonly Regex passwordRegex = new Regex("\"passwd\":\\s*\"(?:[^\"\\\\]|\\\\.)*\"",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches a session value that contains no whitespace; \s* allows for the space that
        /// indented serialization puts after the colon.
        /// </summary>
        private static readonly Regex sessionRegex = new Regex("\"session\":\\s*\"\\S*\"",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);
    }
}

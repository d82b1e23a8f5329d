/*
 * Talks to the controller's JSON API over one HttpClient set up in the constructor.
 * AuthenticateAsync logs in and returns a service ticket, which the two query methods and
 * LogoutAsync take, so authentication must come first. Each request runs through the given policy,
 * which passes its own cancellation token to the request. Each query posts page requests in turn
 * and collects every page's list until an answer says no more remain.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9.Dto;
using Ralnovex.Common.Adapters.Net.Http;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9
{
    /// <summary>
    /// SmartZone public API v9 client: a service ticket from the credential, the access point and
    /// client queries read a page at a time while hasMore says so, and the ticket deleted at
    /// logout. Every call goes through the policy.
    /// </summary>
    public sealed class RuckusApi : IRuckusApi
    {
        /// <summary>
        /// This version text goes into the base address the client is given.
        /// </summary>
        private const string version = "v9_0";
        /// <summary>
        /// Asks for up to this many items per page.
        /// </summary>
        private const int pageSize = 1000;

        private readonly BasicCredential credential;
        private readonly IHttpClient client;
        private readonly AsyncPolicy<HttpResponseMessage> policy;
        private readonly ILog log;
        private readonly UriBuilder uriBuilder = new UriBuilder();

        /// <summary>
        /// A null log falls back to a logger named RuckusApi; the factory is used only here and is
        /// not kept.
        /// </summary>
        public RuckusApi(BasicCredential credential, IHttpClientFactory httpClientFactory, AsyncPolicy<HttpResponseMessage> policy, ILog log, bool ignoreCertErrors)
        {
            this.credential = credential ?? throw new ArgumentNullException(nameof(credential));
            if (httpClientFactory == null) throw new ArgumentNullException(nameof(httpClientFactory));
            this.policy = policy ?? throw new ArgumentNullException(nameof(policy));
            this.log = log ?? LogManager.GetLogger("RuckusApi");

            // MaxConnectionsPerServer limits how many connections the handler opens to the
            // controller at once.
            var handler = new HttpClientHandler { MaxConnectionsPerServer = Constants.MaxConcurrentRequests };
            if (ignoreCertErrors)
            {
                handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true;
            }

            client = httpClientFactory.Create(handler);
            client.BaseAddress = uriBuilder.BaseUri(credential.Hostname, version);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// The service ticket of a login; a refused login throws AuthenticationException.
        /// </summary>
        public async Task<string> AuthenticateAsync(CancellationToken cancellationToken)
        {
            var uri = uriBuilder.AuthenticateUri();
            // The content is built inside the lambda, so each attempt the policy makes sends
            // content of its own.
            using (var response = await policy.ExecuteAsync(token => client.PostAsync(uri, Json(credential), token), cancellationToken))
            {
                if (!response.IsSuccessStatusCode)
                {
                    // A refused login throws with its status, for example "401 Unauthorized".
                    throw new AuthenticationException($"Could not authenticate with {credential.Hostname}: {(int)response.StatusCode} {response.ReasonPhrase}");
                }

                // Returns null if the answer has no serviceTicket field.
                return (string)JObject.Parse(await response.Content.ReadAsStringAsync())["serviceTicket"];
            }
        }

        public async Task LogoutAsync(string serviceTicket, CancellationToken cancellationToken)
        {
            var uri = uriBuilder.LogoutUri(serviceTicket);
            using (var response = await policy.ExecuteAsync(token => client.DeleteAsync(uri, token), cancellationToken))
            {
                // The status is only logged, so a refused logout does not throw here.
                log.DebugFormat("Logout from {0}: {1}", credential.Hostname, (int)response.StatusCode);
            }
        }

        public Task<IList<DeviceDto>> QueryDevicesAsync(string serviceTicket, CancellationToken cancellationToken) =>
            QueryAsync<DeviceDto>(uriBuilder.DevicesUri(serviceTicket), cancellationToken);

        public Task<IList<ClientDto>> QueryClientsAsync(string serviceTicket, CancellationToken cancellationToken) =>
            QueryAsync<ClientDto>(uriBuilder.ClientsUri(serviceTicket), cancellationToken);

        private async Task<IList<T>> QueryAsync<T>(Uri uri, CancellationToken cancellationToken)
        {
            var results = new List<T>();
            for (var page = 1; ; page++)
            {
                // Each request asks for one page with no filters, and pages are numbered from 1.
                var query = new { filters = new object[0], limit = pageSize, page };
                using (var response = await policy.ExecuteAsync(token => client.PostAsync(uri, Json(query), token), cancellationToken))
                {
                    // The body is read before the status check so that a failure message can
                    // include it.
                    var content = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        // A failing page throws, and the items already read are dropped with the
                        // list.
                        throw new HttpRequestException($"{uri} answered {(int)response.StatusCode} {response.ReasonPhrase}: {content}");
                    }

                    var dto = JsonConvert.DeserializeObject<ResponseDto<T>>(content);
                    // A page with no list adds nothing. If pages 1 and 2 each hold 1000 items with
                    // hasMore set and page 3 holds 500 without it, three requests return 2500
                    // items.
                    results.AddRange(dto.List ?? new List<T>());
                    if (!dto.HasMore)
                    {
                        return results;
                    }
                }
            }
        }

        /// <summary>
        /// Serializes a value as UTF-8 JSON with the application/json content type.
        /// </summary>
        private static HttpContent Json(object value) => new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
    }
}

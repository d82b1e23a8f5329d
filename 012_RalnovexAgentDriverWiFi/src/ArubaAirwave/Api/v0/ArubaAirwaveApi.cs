namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Authentication;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using System.Xml.Serialization;

    using Dto;
    using UriBuilder = Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.UriBuilder;

    using Ralnovex.Common.Adapters.Net.Http;

    using log4net;

    using Microsoft.Extensions.Caching.Memory;

    using Polly;
    using Polly.Caching.Memory;

    /// <summary>
    ///     Aruba Airwave client
    /// </summary>
    public sealed class ArubaAirwaveApi : IArubaAirwaveApi
    {
        private readonly IHttpClient client;

        private readonly ConnectionDetails connection;

        private readonly IHttpClientFactory httpClientFactory;

        private readonly ILog log;

        private readonly AsyncPolicy<HttpResponseMessage> policy;

        private readonly UriBuilder uriBuilder;

        // This is a per-instalnce token.
        private string token = "";

        /// <summary>
        ///     Initializes a new instance of the <see cref="ArubaAirwaveApi" /> class.
        /// </summary>
        /// <param name="connection">The Aruba AirWave connection.</param>
        /// <param name="httpClientFactory">The HTTP client factory.</param>
        /// <param name="policy">The policy.</param>
        /// <param name="log">The log.</param>
        /// <param name="ignoreCertErrors">if set to <c>true</c> [ignore cert errors].</param>
        /// <exception cref="System.ArgumentNullException">
        ///     connection
        ///     or
        ///     httpClientFactory
        ///     or
        ///     policy
        /// </exception>
        public ArubaAirwaveApi(ConnectionDetails connection, IHttpClientFactory httpClientFactory, AsyncPolicy<HttpResponseMessage> policy, ILog log = null, bool ignoreCertErrors = false)
        {
            // The constructor throws ArgumentNullException for a null connection, factory or
            // policy. A null log falls back to a logger named after IArubaAirwaveApi.
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            this.policy = policy ?? throw new ArgumentNullException(nameof(policy));
            this.log = log ?? LogManager.GetLogger(nameof(IArubaAirwaveApi));

            // The URI builder must exist before CreateHttpClient runs, because that method uses it
            // to set the client's base address.
            this.uriBuilder = new UriBuilder();
            this.client = this.CreateHttpClient(ignoreCertErrors);
        }

        /// <summary>
        /// Authenticate with Aruba Airwave
        /// Post a www-x-url-form-engcoded with application
        /// to an http endpoint for url login
        /// with eh given crednetials
        /// note the elements in the post body should be ordered
        /// The return code is debug-logged.
        /// The response should contain a token header
        /// which is stored.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        /// <exception cref="System.Security.Authentication.AuthenticationException">
        /// Could not authenticate. An exception occurred.
        /// or
        /// Could not authenticate. Response return code: {0}
        /// or
        /// Could not authenticate. Token not found.
        /// </exception>
        public async Task AuthenticateAsync(CancellationToken cancellationToken)
        {
            HttpResponseMessage response;

            try
            {
                // Any failure while building or posting the login form is wrapped in an
                // AuthenticationException, with the original exception kept as the inner one.
                var uri = this.uriBuilder.AuthenticateUri();
                var dto = new List<KeyValuePair<string, string>>
                              {
                                  new KeyValuePair<string, string>("credential_0", this.connection.Username),
                                  new KeyValuePair<string, string>("credential_1", this.connection.Password),
                                  new KeyValuePair<string, string>("destination", "/api")
                              };

                // FormUrlEncodedContent encodes the pairs in list order, so the order of the list
                // entries above is the order of the form fields.
                var content = new FormUrlEncodedContent(dto);

                response = await this.PostAsync(content, uri, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new AuthenticationException("Could not authenticate. An exception occurred.", ex);
            }

            // The status is logged before it is checked, so failed logins also show their code in
            // the debug log.
            this.log.DebugFormat("Authentication Return code: {0}", response.StatusCode);

            if (!response.IsSuccessStatusCode)
            {
                // A reply that arrives with a non-success status is not wrapped like a transport
                // failure. It fails here with the status code in the message.
                throw new AuthenticationException($"Could not authenticate. Response return code: {response.StatusCode}");
            }

            try
            {
                // A missing header makes GetValues throw, which becomes the "Token not found"
                // AuthenticationException.
                this.token = response.Headers.GetValues("x-biscotti").ToString();
            }
            catch (Exception ex)
            {
                throw new AuthenticationException("Could not authenticate. Token not found.", ex);
            }
        }

        /// <summary>
        ///     Get Access Points.  This method should request the Aruba Airwave
        ///     List as XML and parse it into the appropriate model.
        ///     This should return a list of access points
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public async Task<IList<AccessPointDto>> QueryAccessPointsAsync(CancellationToken cancellationToken)
        {
            var uri = this.uriBuilder.ListUri();
            var model = await this.QueryAsync<AccessPointDto>(uri, cancellationToken).ConfigureAwait(false);

            // The list is copied, so callers get their own IList and not the deserialized
            // collection.
            return model.AccessPoints.ToList();
        }

        /// <summary>
        ///     Creates the HTTP client.
        /// </summary>
        /// <param name="ignoreCertErrors">Ignore certificate errors.</param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private IHttpClient CreateHttpClient(bool ignoreCertErrors)
        {
            // Set the client settings
            var httpClientHandler = new HttpClientHandler
                                        {
                                            AllowAutoRedirect = true,
                                            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                                            MaxConnectionsPerServer = this.connection.MaxConcurrentRequests > 0 ? this.connection.MaxConcurrentRequests : 25
                                        };

            // When this flag is set, every server certificate is accepted for this client.
            if (ignoreCertErrors)
            {
                httpClientHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true;
            }

            var httpClient = this.httpClientFactory.Create(httpClientHandler);

            // A port of 0 means the field was never set, so 443 is used. The port is a ushort, so
            // it is never negative.
            httpClient.BaseAddress = this.uriBuilder.BaseUri(this.connection.Address, this.connection.Port > 0 ? this.connection.Port : 443);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));

            return httpClient;
        }

        /// <summary>
        /// Post HTTP request .
        /// </summary>
        /// <param name="content"></param>
        /// <param name="uri">The URI.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        private async Task<HttpResponseMessage> PostAsync(FormUrlEncodedContent content, Uri uri, CancellationToken cancellationToken)
        {
            var absoluteUri = this.ToAbsoluteUri(uri);

            // The policy may run this delegate more than once. Each run logs and times its own
            // attempt, and the dictionary gives the policy the relative URI under the key "URI".
            var response = await this.policy.ExecuteAsync(
                               async context =>
                                   {
                                       this.log.DebugFormat("POST {0}", absoluteUri);

                                       var stopWatch = new System.Diagnostics.Stopwatch();
                                       stopWatch.Start();

                                       var x = await this.client.PostAsync(uri, content, cancellationToken);

                                       stopWatch.Stop();
                                       // A reply without a Content-Length is logged as 0 bytes.
                                       this.log.DebugFormat("Reply {0}. {1} bytes in {2}", absoluteUri, x.Content?.Headers?.ContentLength ?? 0, stopWatch.Elapsed);

                                       return x;
                                   },
                               new Dictionary<string, object>
                                   {
                                       {
                                           "URI", uri
                                       }
                                   }).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        ///     Query a response from the API
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        private async Task<AccessPointListDto> QueryAsync<T>(Uri uri, CancellationToken cancellationToken) where T : new()
        {
            var absoluteUri = this.ToAbsoluteUri(uri);

            // As with POST, every policy attempt logs and times its own request.
            var response = await this.policy.ExecuteAsync(
                               async context =>
                                   {
                                       this.log.DebugFormat("GET {0}", absoluteUri);

                                       var stopWatch = new System.Diagnostics.Stopwatch();
                                       stopWatch.Start();

                                       var x = await this.client.GetAsync(uri, cancellationToken);

                                       stopWatch.Stop();
                                       this.log.DebugFormat("Reply {0}. {1} bytes in {2}", absoluteUri, x.Content?.Headers?.ContentLength ?? 0, stopWatch.Elapsed);

                                       return x;
                                   },
                               new Dictionary<string, object>
                                   {
                                       {
                                           "URI", uri
                                       }
                                   }).ConfigureAwait(false);

            // The status is captured first so that a failure while reading the body can still
            // report it.
            var statusCode = (int)response.StatusCode;

            string content;
            try
            {
                // The body is read before the status check so that an error reply's text goes into
                // the HttpException message.
                content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                this.log.DebugFormat("GET: {0}\n Response: {1}", absoluteUri, content);
            }
            catch (Exception ex)
            {
                throw new HttpException(statusCode, $"[{statusCode}] failed to read content from {absoluteUri}.", ex);
            }

            if (!response.IsSuccessStatusCode)
            {
                // The exception carries the numeric HTTP status, and its message holds the body
                // that was read above.
                throw new HttpException(statusCode, $"[{statusCode}] Query error for {absoluteUri}: '{content}'.");
            }

            var model = ToDto(content);
            return model;
        }

        /// <summary>
        ///     Convert the string response into the corresponding DTO.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <returns></returns>
        private static AccessPointListDto ToDto(string xml)
        {
            // Every "amp:" substring is removed, so prefixed names reach the serializer without
            // that prefix. Text content with that substring is changed too.
            xml = xml.Replace("amp:", "");

            var dto = ArubaXmlSerializer<AccessPointListDto>.Deserialize(xml);
            return dto;
        }

        /// <summary>
        ///     Maps the response to the full URI.
        /// </summary>
        /// <param name="uri">The URI.</param>
        private Uri ToAbsoluteUri(Uri uri)
        {
            // A relative URI is resolved against the client's base address. This is used only for
            // logging and error messages.
            return new Uri(this.client.BaseAddress, uri);
        }
    }
}

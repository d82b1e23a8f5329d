/*
 * Creates Aruba Airwave API clients, each given a resilience policy that is shared between
 * connections with the same credentials, address and port. The constructor builds one global HTTP
 * policy from default settings and an in-memory policy cache. Create asks CreatePolicy for the
 * keyed policy, logs when certificate errors are ignored, and then hands the connection, HTTP
 * client factory, policy and logger to the API.
 */
using Ralnovex.Common.Adapters.Net.Http;
using Ralnovex.Driver.Policies;
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Polly;
using Polly.Caching;
using Polly.Caching.Memory;
using System;
using System.Net.Http;

namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave
{
    using Api;
    using Api.v0;

    public sealed class ArubaAirwaveApiFactory
    {
        private readonly CachePolicy<AsyncPolicy<HttpResponseMessage>> cachePolicy;
        private readonly AsyncPolicy<HttpResponseMessage> globalPolicy;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILog log;

        /// <summary>
        /// Constructs a new instance of <see cref="ArubaAirwaveApiFactory"/> with the specified <see cref="IHttpClientFactory"/> and <see cref="ILog"/>.
        /// </summary>
        public ArubaAirwaveApiFactory(IHttpClientFactory httpClientFactory, ILog logger = null)
        {
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            log = logger ?? LogManager.GetLogger("ArubaAirwaveApi");

            var policySettings = HttpPolicySettings.CreateDefault();
            globalPolicy = HttpPolicyFactory.Create(policySettings, log);

            var memoryCache = new MemoryCache(new MemoryCacheOptions());
            var memoryCacheProvider = new MemoryCacheProvider(memoryCache);
            // The sliding one-hour lifetime keeps a cached policy while it is looked up at least
            // once an hour; after an hour unused, the next request for that key builds a new one.
            cachePolicy = Policy.Cache<AsyncPolicy<HttpResponseMessage>>(memoryCacheProvider, new SlidingTtl(TimeSpan.FromHours(1)));
        }

        public IArubaAirwaveApi Create(ConnectionDetails connection)
        {
            var policy = CreatePolicy(connection);
            if (connection.IgnoreCertificateErrors)
            {
                log.Info("Certificate errors ignored for Aruba Airwave WiFi controller.");
            }
            return new ArubaAirwaveApi(connection, httpClientFactory, policy, log, connection.IgnoreCertificateErrors);
        }

        private AsyncPolicy<HttpResponseMessage> CreatePolicy(ConnectionDetails connection)
        {
            var key = connection.Username + connection.Password + connection.Address + connection.Port.ToString();
            // A limit of zero or less falls back to 25 concurrent requests.
            var maxConcurrentRequests = connection.MaxConcurrentRequests > 0 ? connection.MaxConcurrentRequests : 25;
            // On a cache miss the global policy is wrapped with this call's concurrency limit; on
            // a hit the cached policy is returned, so a later connection with the same key but a
            // different limit still gets the first limit.
            var sharedPolicy = cachePolicy.Execute(context => HttpPolicyFactory.Create(globalPolicy, maxConcurrentRequests), new Context(key));
            return sharedPolicy;
        }
    }
}

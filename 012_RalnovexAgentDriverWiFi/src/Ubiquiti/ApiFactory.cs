using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0;
using Ralnovex.Common.Adapters.Net.Http;
using Ralnovex.Driver.Policies;
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Polly;
using Polly.Caching;
using Polly.Caching.Memory;
using System;
using System.Net.Http;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti
{
    public sealed class ApiFactory
    {
        private readonly CachePolicy<AsyncPolicy<HttpResponseMessage>> cachePolicy;
        private readonly AsyncPolicy<HttpResponseMessage> globalPolicy;

        private readonly IHttpClientFactory httpClientFactory;

        private readonly ILog log;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiFactory"/> class.
        /// </summary>
        /// <param name="httpClientFactory">The HTTP Client Factory.</param>
        /// <param name="logger">The logger instance to use.</param>
        public ApiFactory(IHttpClientFactory httpClientFactory, ILog logger = null)
        {
            // Without a client factory no API can be built, so this fails early.
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            this.log = logger ?? LogManager.GetLogger("UbiquitiApi");

            var settings = HttpPolicySettings.CreateDefault();
            // Built once per factory and wrapped by every per-connection policy, so its limits
            // apply across all controllers.
            this.globalPolicy = HttpPolicyFactory.Create(settings, this.log);

            var cache = new MemoryCache(new MemoryCacheOptions());
            var cacheProvider = new MemoryCacheProvider(cache);
            // One cache shared by every connection; a policy stays cached while it keeps being
            // used, and is dropped after an hour without use.
            this.cachePolicy = Policy.Cache<AsyncPolicy<HttpResponseMessage>>(cacheProvider, new SlidingTtl(TimeSpan.FromHours(1)));
        }

        public IUbiquitiApi Create(ConnectionDetails connection)
        {
            var policy = this.CreatePolicy(connection);

            // Only logged here; the flag itself is passed on to the API.
            if (connection.IgnoreCertificateErrors)
            {
                this.log.Info($"Certificate errors ignored for Ubiquiti WiFi controller.");
            }

            return new UbiquitiApi(
                connection,
                this.httpClientFactory,
                policy,
                this.log,
                ignoreCertErrors: connection.IgnoreCertificateErrors);
        }

        /// <summary>
        /// Creates the polly policy using the UbiquitiConnection as the context.
        /// Polly will cache these policies/context and reuse the policies when the same connection information
        /// is provided.
        /// </summary>
        /// <param name="connection">The ubiquiti wifi controller connection details.</param>
        private AsyncPolicy<HttpResponseMessage> CreatePolicy(ConnectionDetails connection)
        {
            // Create a unique context key. We will provide this to polly for the internal lookup
            // of the cached policy.
            var contextKey = connection.Username
                             + connection.Password
                             + connection.Address
                             + connection.Port.ToString()
                             + connection.SiteName;

            // Zero or a negative value from the connection settings falls back to 25 concurrent
            // requests per controller.
            var maxConcurrentRequests = connection.MaxConcurrentRequests > 0 ? connection.MaxConcurrentRequests : 25;
            // The cache looks up the policy by the context key, so every connection with the same
            // key shares one policy and one concurrency limit. A changed password gives a new key
            // and a new policy.
            var policy = this.cachePolicy.Execute(context =>
            {
                // Pass the maxConcurrent requests for this specific UniFi WiFi controller.
                // The cache will look at the context and try to find if there are any cached policies
                // based on the context being provide, which in this case it uses the context key.
                return HttpPolicyFactory.Create(this.globalPolicy, maxConcurrentRequests);
            },
            new Context(contextKey));

            return policy;
        }
    }
}

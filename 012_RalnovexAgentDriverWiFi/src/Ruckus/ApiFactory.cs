/*
 * Creates API clients for credentials, giving each client a request policy. The constructor builds
 * one global HTTP policy from default settings and an in-memory cache. CreatePolicy keys that
 * cache on username, password and host name. Repeated Create calls with the same credential reuse
 * one policy until it goes unused for an hour. The certificate-error flag is read once from app
 * settings and passed to every client.
 */
using System;
using System.Configuration;
using System.Net.Http;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Api;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9;
using Ralnovex.Common.Adapters.Net.Http;
using Ralnovex.Driver.Policies;
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Polly;
using Polly.Caching;
using Polly.Caching.Memory;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus
{
    public sealed class ApiFactory
    {
        /// <summary>
        /// Caches built policies per credential key; the sliding expiry restarts whenever an entry
        /// is reused.
        /// </summary>
        private readonly CachePolicy<AsyncPolicy<HttpResponseMessage>> cachePolicy;
        private readonly AsyncPolicy<HttpResponseMessage> globalPolicy;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly bool ignoreCertErrors;
        private readonly ILog log;

        public ApiFactory(IHttpClientFactory httpClientFactory, ILog logger = null)
        {
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            log = logger ?? LogManager.GetLogger("RuckusApi");

            var settings = HttpPolicySettings.CreateDefault();
            globalPolicy = HttpPolicyFactory.Create(settings, log);
            var memoryCache = new MemoryCache(new MemoryCacheOptions());
            var provider = new MemoryCacheProvider(memoryCache);
            cachePolicy = Policy.Cache<AsyncPolicy<HttpResponseMessage>>(provider, new SlidingTtl(TimeSpan.FromHours(1)));
            var ignoreCert = ConfigurationManager.AppSettings["IgnoreRuckusCertErrors"] ?? "false";
            // Only "true", in any letter case, enables the flag; a missing setting or any other
            // value leaves it off.
            ignoreCertErrors = string.Equals(ignoreCert, bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }

        public IRuckusApi Create(BasicCredential credential)
        {
            var policy = CreatePolicy(credential);
            return new RuckusApi(credential, httpClientFactory, policy, log, ignoreCertErrors);
        }

        private AsyncPolicy<HttpResponseMessage> CreatePolicy(BasicCredential credential)
        {
            var key = $"{credential.Username}{credential.Password}{credential.Hostname}";
            // Polly uses the Context operation key as the cache key. On a miss, a new policy is
            // built from the global policy and Constants.MaxConcurrentRequests and then stored.
            var policy = cachePolicy.Execute((context) =>
            {
                return HttpPolicyFactory.Create(globalPolicy, Constants.MaxConcurrentRequests);
            }, new Context(key));
            return policy;
        }
    }
}

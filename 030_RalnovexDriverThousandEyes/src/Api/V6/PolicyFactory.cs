/*
 * Builds and caches the Polly policy that wraps each HTTP call to the API. Create checks its
 * inputs and derives a key from the base URI, bearer token and settings. It then asks an in-memory
 * cache with a one-hour sliding expiry for a policy under that key. Only on a miss does it combine
 * retry, circuit breaker, bulkhead, throttle and timeout through HttpPolicyFactory, so callers
 * with the same key get the same policy object and share its state.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Ralnovex.Driver.Policies;
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Polly;
using Polly.Caching;
using Polly.Caching.Memory;

namespace Ralnovex.Driver.ThousandEyes.Api.V6
{
    /// <summary>
    ///     Generates Polly-based policies to wrap HTTP calls in, to add such things as fault-tolerance
    ///     and rate-limiting.
    /// </summary>
    internal sealed class PolicyFactory
    {
        /// <summary>
        /// A cache policy whose cached result is itself a policy. It lives as long as this factory,
        /// so keys are shared only among calls on one instance.
        /// </summary>
        private readonly CachePolicy<AsyncPolicy<HttpResponseMessage>> cachePolicy;

        public PolicyFactory()
        {
            MemoryCache policyCache =
                new MemoryCache(new MemoryCacheOptions());
            MemoryCacheProvider memoryCacheProvider = new MemoryCacheProvider(policyCache);
            // Each read of a key resets its one-hour expiry, so a policy used at least hourly is
            // not rebuilt. The cast picks the overload with an error-callback parameter, which a
            // bare null literal could not select.
            this.cachePolicy = Policy.Cache<AsyncPolicy<HttpResponseMessage>>(memoryCacheProvider,
                new SlidingTtl(TimeSpan.FromHours(1)), (Action<Context, string, Exception>)null);
        }

        public AsyncPolicy<HttpResponseMessage> Create(string baseUri, string bearerToken,
            HttpPolicySettings settings, ILog log)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException(nameof(baseUri));
            }

            // Rejecting relative URIs here also means the new Uri call in CreateCacheKey cannot
            // throw.
            if (!Uri.TryCreate(baseUri, UriKind.Absolute, out Uri _))
            {
                throw new FormatException(baseUri + " must be an absolute URI.");
            }

            // An empty token is rejected as well, with the same exception type as a null one.
            if (string.IsNullOrEmpty(bearerToken))
            {
                throw new ArgumentNullException(nameof(bearerToken));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            string cacheKey = CreateCacheKey(baseUri, bearerToken, settings);
            // The key becomes the context's operation key, which the cache policy uses to look up
            // and store the result.
            Context context = new Context(cacheKey);

            AsyncPolicy<HttpResponseMessage> policy = this.cachePolicy.Execute(policyContext =>
            {
                // This delegate runs only on a cache miss, so the message marks each policy that
                // is actually built.
                log.InfoFormat("Creating new policy with cache key: {0}", cacheKey);

                AsyncPolicy<HttpResponseMessage> retry =
                    HttpPolicyFactory.CreateRetry(settings.Retries, log);
                AsyncPolicy<HttpResponseMessage> circuitBreaker =
                    HttpPolicyFactory.CreateCircuitBreaker(settings.CircuitBreaker, log);
                AsyncPolicy<HttpResponseMessage> bulkhead =
                    HttpPolicyFactory.CreateBulkhead(settings.Bulkhead);
                IAsyncPolicy<HttpResponseMessage> throttle =
                    HttpPolicyFactory.CreateThrottle(settings.Throttle);
                AsyncPolicy<HttpResponseMessage> timeout = HttpPolicyFactory.CreateTimeout(settings.Timeout, log);

                return HttpPolicyFactory.Create(retry, circuitBreaker, bulkhead, throttle, timeout);
            }, context);

            return policy;
        }

        /// <summary>
        ///     Create the default policy settings, based on the documented rate-limiting.
        ///     See: https://docs.thousandeyes.com/product-documentation/api/overview.
        /// </summary>
        public static HttpPolicySettings CreateDefaultPolicySettings()
        {
            // In numbers: at most 8 parallel calls, and a 0.6 failure rate over a one-minute
            // sample of at least 10 calls before a 30 s break. Retries are limited to 3 with a 2 s
            // median first delay, each call times out after 10 s, and the limit is 240 requests
            // per minute, four a second on average.
            HttpPolicySettings settings = new HttpPolicySettings
            {
                Bulkhead = new BulkheadPolicySettings {MaxParallelization = 8},
                CircuitBreaker = new CircuitBreakerPolicySettings
                {
                    FailureRate = 0.6,
                    SamplePeriod = TimeSpan.FromMinutes(1),
                    MinimumThroughput = 10,
                    BreakDuration = TimeSpan.FromSeconds(30)
                },
                Retries = new RetryPolicySettings {RetryCount = 3, MedianFirstRetryDelay = TimeSpan.FromSeconds(2)},
                Timeout = new TimeoutPolicySettings {Timeout = TimeSpan.FromSeconds(10)},
                Throttle = new ThrottlePolicySettings
                {
                    Burst = 1,
                    Period = TimeSpan.FromMinutes(1),
                    Requests = 240
                }
            };

            return settings;
        }

        /// <summary>
        ///     Create a key that will be unique depending on the Uri, access token and policy settings
        ///     if those ever change.
        /// </summary>
        private static string CreateCacheKey(string baseUri, string bearerToken, HttpPolicySettings settings)
        {
            Uri uri = new Uri(baseUri);
            Dictionary<string, string> input = new Dictionary<string, string> {{"bearerToken", bearerToken}};
            // The token is passed as extra key input alongside the parsed URI and the settings.
            string key = settings.CreatePolicyKey(uri, null, input);

            return key;
        }
    }
}

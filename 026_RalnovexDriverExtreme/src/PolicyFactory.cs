/*
 * Builds HTTP resilience policies for the Extreme API and caches them in a single process-wide
 * instance. Create validates its inputs, derives a key from the base address, credentials and
 * settings, and asks a Polly cache policy for the policy under that key; only on a miss does it
 * compose retry, circuit breaker, bulkhead and timeout into a new one. Callers with identical
 * inputs therefore share one policy object, including its circuit breaker and bulkhead state.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Ralnovex.Driver.Policies;
using log4net;
using Polly;
using Polly.Caching;
using Polly.Caching.Memory;
using Microsoft.Extensions.Caching.Memory;

namespace Ralnovex.Driver.Extreme
{
  internal sealed class PolicyFactory
  {
    /// <summary>
    /// Lazy defers construction until Instance is first read and builds the factory once even under
    /// concurrent access.
    /// </summary>
    private static readonly Lazy<PolicyFactory> instance = new Lazy<PolicyFactory>(() => new PolicyFactory());
    private readonly CachePolicy<AsyncPolicy<HttpResponseMessage>> cachePolicy;

    public static PolicyFactory Instance { get => instance.Value; }

    private PolicyFactory()
    {
      MemoryCacheOptions options = new MemoryCacheOptions();

      IMemoryCache cache = new MemoryCache(options);
      MemoryCacheProvider provider = new MemoryCacheProvider(cache);
      // Sliding one-hour lifetime: each cache hit pushes expiry back another hour, so a policy in
      // steady use is not rebuilt.
      cachePolicy = Policy.Cache<AsyncPolicy<HttpResponseMessage>>(provider, new SlidingTtl(TimeSpan.FromHours(1)));
    }

    public AsyncPolicy<HttpResponseMessage> Create(string baseAddress, string username, string password, HttpPolicySettings settings, ILog log)
    {
      if (baseAddress == null)
      {
        throw new ArgumentNullException(nameof(baseAddress));
      }

      if (!Uri.TryCreate(baseAddress, UriKind.Absolute, out _))
      {
        throw new FormatException(baseAddress + " must be an absolute URI.");
      }

      // Empty strings are rejected as well as null, both with ArgumentNullException.
      if (string.IsNullOrEmpty(username))
      {
        throw new ArgumentNullException(nameof(username));
      }

      if (string.IsNullOrEmpty(password))
      {
        throw new ArgumentNullException(nameof(password));
      }

      if (settings == null)
      {
        throw new ArgumentNullException(nameof(settings));
      }

      if (log == null)
      {
        throw new ArgumentNullException(nameof(log));
      }

      string cacheKey = CreateCacheKey(baseAddress, username, password, settings);

      var policy = cachePolicy.Execute(context =>
      {
        log.InfoFormat("Creating new policy with cache key: {0}", cacheKey);

        var retry = HttpPolicyFactory.CreateRetry(settings.Retries, log, null);
        var cb = HttpPolicyFactory.CreateCircuitBreaker(settings.CircuitBreaker, log);
        var bulkhead = HttpPolicyFactory.CreateBulkhead(settings.Bulkhead);
        var timeout = HttpPolicyFactory.CreateTimeout(settings.Timeout, log);

        return HttpPolicyFactory.Create(retry, cb, bulkhead, timeout);
      }, new Context(cacheKey));

      return policy;
    }

    public static HttpPolicySettings CreateDefaultPolicySettings()
    {
      return new HttpPolicySettings
      {
        Bulkhead = new BulkheadPolicySettings
        {
          MaxParallelization = 200,
        },
        CircuitBreaker = new CircuitBreakerPolicySettings
        {
          FailureRate = 0.6d,
          SamplePeriod = TimeSpan.FromMinutes(1),
          MinimumThroughput = 10,
          BreakDuration = TimeSpan.FromSeconds(30),
        },
        Retries = new RetryPolicySettings
        {
          RetryCount = 3,
          MedianFirstRetryDelay = TimeSpan.FromSeconds(2),
        },
        Timeout = new TimeoutPolicySettings
        {
          Timeout = TimeSpan.FromSeconds(15),
        },
        Throttle = new ThrottlePolicySettings
        {
          Burst = 7500,
          Period = TimeSpan.FromHours(1),
          Requests = 7500,
        },
      };
    }

    private static string CreateCacheKey(string baseUri, string username, string password, HttpPolicySettings settings)
    {
      Uri uri = new Uri(baseUri);

      Dictionary<string, string> meta = new Dictionary<string, string>
      {
        { "username", username },
        { "password", password },
      };

      // Credentials travel as metadata alongside the parsed URI; the key format itself comes from
      // settings.CreatePolicyKey.
      return settings.CreatePolicyKey(uri, null, meta);
    }
  }
}

/*
 * Builds Meraki API clients from an API key and optional organization, endpoint, log and policy
 * settings. A key of the form "test:<key>:<url>" is split so the URL overrides the endpoint, and a
 * key found among the simulated environments yields a simulated client instead of a real one. Real
 * clients get a retry, circuit-breaker, bulkhead, throttle and timeout policy set. That set is
 * held in a memory cache owned by the factory instance, so repeated Create calls for the same key,
 * organization, endpoint and settings share one set.
 */
using Ralnovex.Common.Adapters.Net.Http;
using Ralnovex.Driver.Meraki.Api.Policies;
using Ralnovex.Driver.Meraki.Api.v1.Simulation;
using Ralnovex.Driver.Policies;
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Polly;
using Polly.Caching;
using Polly.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Ralnovex.Driver.Meraki.Api.v1
{
	public sealed class ApiFactory
	{
		/// <summary>
		/// Holds whole policy sets keyed by the string from CreateCacheKey. The one-hour sliding
		/// expiry drops a set unused for an hour, and the next Create for that key then builds one
		/// with fresh state.
		/// </summary>
		readonly CachePolicy<AsyncPolicy<HttpResponseMessage>> cachePolicy;
		readonly IHttpClientFactory httpClientFactory;
		readonly Dictionary<string, SimulatedEnvironment> simulatedEnvironments;

		public ApiFactory(IHttpClientFactory httpClientFactory) : this(httpClientFactory, null)
		{
		}

		public ApiFactory(IHttpClientFactory httpClientFactory, IList<SimulatedEnvironment> simulatedEnvironments)
		{
			this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));

			this.simulatedEnvironments = SimulatedEnvironmentsPolicy.CreateDefault(simulatedEnvironments);

			var provider = new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()));
			cachePolicy = Policy.Cache<AsyncPolicy<HttpResponseMessage>>(
				provider,
				new SlidingTtl(TimeSpan.FromHours(1)));
		}

		public IMerakiApi Create(string apiKey, string organizationId = default(string), string apiUri = default(string), ILog generalLog = default(ILog), HttpPolicySettings policySettings = default(HttpPolicySettings), bool ignoreCertificateErrors = false)
		{
			var log = generalLog ?? LogManager.GetLogger(typeof(IMerakiApi));

			if (apiKey.StartsWith("test:"))
			{
				// On success the key keeps its "test:" prefix and the parsed URL replaces apiUri.
				// On failure both are left as passed in.
				if (TryParseTestEndpoint(apiKey, out var newApiUri, out var newApiKey))
				{
					apiKey = newApiKey;
					apiUri = newApiUri;
				}
				else
					log.Warn("Failed to parse test key; test key format must be test:<apiKey>:<testEndpointUrl>");
			}

			var uriBuilder = string.IsNullOrEmpty(apiUri) ? new MerakiUriBuilder() : new MerakiUriBuilder(apiUri);

			policySettings = policySettings ?? CreateDefaultPolicySettings();

			// The policy set is built, and cached, before the simulated check, so simulated keys
			// also create a cache entry.
			var policy = CreatePolicy(uriBuilder.BaseUri, organizationId, apiKey, policySettings, log);
			if (!simulatedEnvironments.TryGetValue(apiKey, out var simulatedEnvironment))
				return new MerakiApi(apiKey, httpClientFactory, uriBuilder, policy, policySettings.Bulkhead.MaxParallelization, generalLog, ignoreCertificateErrors);

			return new SimulatedMerakiApi(simulatedEnvironment);
		}

		static bool TryParseTestEndpoint(string apiKey, out string testEndpoint, out string testKey)
		{
			testKey = null;
			testEndpoint = null;

			try
			{
				if (string.IsNullOrEmpty(apiKey))
					return false;

				var match = System.Text.RegularExpressions.Regex.Match(apiKey, @"^(test:.+?):(.*)$");

				if (!match.Success)
					return false;

				var part1 = match.Groups[1].Captures[0].Value;

				var part2 = match.Groups[2].Captures[0].Value;
				// A relative or malformed endpoint fails the whole parse and leaves both outputs
				// null.
				if (!Uri.TryCreate(part2, UriKind.Absolute, out var uri))
					return false;

				testEndpoint = uri.AbsoluteUri;
				testKey = part1;

				return true;
			}
			catch
			{
				// Ignore errors
				return false;
			}
		}

		private static HttpPolicySettings CreateDefaultPolicySettings()
		{
			// The circuit opens when 60% of calls fail within one minute, but only once at least
			// 10 calls were seen, and it stays open for 30 seconds. The throttle allows 5 requests
			// per second with a burst of 5.
			return new HttpPolicySettings
			{
				Bulkhead = new BulkheadPolicySettings
				{
					MaxParallelization = 8,
				},
				CircuitBreaker = new CircuitBreakerPolicySettings
				{
					FailureRate = 0.6,
					SamplePeriod = TimeSpan.FromMinutes(1),
					MinimumThroughput = 10,
					BreakDuration = TimeSpan.FromSeconds(30),
				},
				Retries = new RetryPolicySettings
				{
					RetryCount = 7,
					MedianFirstRetryDelay = TimeSpan.FromSeconds(2),
				},
				Timeout = new TimeoutPolicySettings
				{
					Timeout = TimeSpan.FromSeconds(10),
				},
				Throttle = new ThrottlePolicySettings
				{
					Requests = 5,
					Period = TimeSpan.FromSeconds(1),
					Burst = 5,
				},
			};
		}

		private AsyncPolicy<HttpResponseMessage> CreatePolicy(string uri, string organizationId, string apiKey, HttpPolicySettings settings, ILog log)
		{
			var cacheKey = CreateCacheKey(uri, organizationId, apiKey, settings);

			// Cache the entire set of policies for a given client to support metering and throttling regardless of reauthentication.
			// Must return CachePolicy, and not PolicyBase/ISyncPolicy, so the `.Execute()` from only this base type will support cache lookup/put:
			// https://github.com/App-vNext/Polly/wiki/Polly-and-HttpClientFactory/bc530da420e5131b4fed507e4e3db1a7f816417f#using-a-different-cache-key-on-each-request
			CachePolicy<AsyncPolicy<HttpResponseMessage>> policySelectionPolicy = cachePolicy;
			// The delegate runs only when the context's key is not in the cache. On a hit the
			// stored set is returned, so the log line marks a newly built set.
			var gotFromCache = policySelectionPolicy.Execute(context =>
			{
				log.InfoFormat("Creating new policy with cache key: {0}", cacheKey);

				// Order of policies is important; first is outer-most wrapper; for rationale see https://github.com/App-vNext/Polly/wiki/PolicyWrap
				var retry = HttpPolicyFactory.CreateRetry(settings.Retries, log);
				var circuitBreaker = HttpPolicyFactory.CreateCircuitBreaker(settings.CircuitBreaker, log);
				var bulkhead = HttpPolicyFactory.CreateBulkhead(settings.Bulkhead);
				var throttle = HttpPolicyFactory.CreateThrottle(settings.Throttle);
				var timeout = HttpPolicyFactory.CreateTimeout(settings.Timeout, log);

				return HttpPolicyFactory.Create(retry, circuitBreaker, bulkhead, throttle, timeout);
			}, new Context(cacheKey));

			return gotFromCache;
		}

		private static string CreateCacheKey(string uri, string organizationId, string apiKey, HttpPolicySettings settings)
		{
			var baseUri = new Uri(uri);

			var orgUri = string.IsNullOrEmpty(organizationId) ?
				baseUri :
				new Uri(baseUri, $"/organization/{organizationId}");

			// Including the key gives each API key its own policy set, so clients for different
			// keys never share throttling or circuit state.
			var headers = new Dictionary<string, string>
			{
				{ "apiKey", apiKey }
			};

			return settings.CreatePolicyKey(orgUri, headers: headers);
		}
	}
}

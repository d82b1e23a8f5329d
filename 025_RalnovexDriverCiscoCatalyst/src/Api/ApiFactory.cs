/*
 * Builds a Cisco Catalyst API client whose HTTP calls pass through composed Polly policies for
 * retry, circuit breaking, concurrency, rate limiting and timeout. Create validates the caller's
 * policy, then builds one composed policy for bulk calls and one for non-bulk calls, plus one
 * HttpClient, and hands all three to CiscoCatalystApi. Composed policies and bulkheads are kept in
 * a static in-memory Polly cache keyed by host and settings. Clients created with the same host
 * and settings therefore share one policy instance, so their rate limit, bulkhead and breaker
 * state is shared too.
 */
using Ralnovex.Driver.Policies;
using log4net;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Polly;
using Polly.Caching;
using Polly.Caching.Memory;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using Polly.Bulkhead;
using Polly.CircuitBreaker;
using Polly.RateLimit;

namespace Ralnovex.Driver.CiscoCatalyst.Api
{
	public static class ApiFactory
	{
		public static ICiscoCatalystApi Create(string hostname, string username, string password,
		                                       bool ignoreCertificateErrors, Policy policy, string contextName = null)
		{
			// A null policy is rejected outright, while a policy that is present but fails its
			// data-annotation checks is replaced by Policy.Default below.
			if (policy == null)
			{
				throw new ArgumentNullException(nameof(policy));
			}

			if (!IsModelValid(policy))
			{
				log.Warn("The specified policy has invalid settings, using default policy.");
				policy = Policy.Default;
			}
			
			// Floors concurrency at one, so a configured 0 or negative value still allows one
			// request at a time and one connection.
			var concurrency = Math.Max(policy.ConcurrentRequests, 1);
			var retryCount = policy.RetryCount;
			var retryDelay = TimeSpan.FromMilliseconds(policy.RetryDelayMilliseconds);

			// Only a missing BulkApi or NonBulkApi section falls back to the default rate; each
			// section is resolved on its own.
			var bulkRate = policy.BulkApi?.Rate ?? Policy.Default.BulkApi.Rate;
			var bulkPolicy = CreatePolicy(hostname, bulkRate, concurrency, retryDelay, retryCount, policy.RequestTimeout, type: "Bulk");
			var nonBulkRate = policy.NonBulkApi?.Rate ?? Policy.Default.NonBulkApi.Rate;
			var nonBulkPolicy = CreatePolicy(hostname, nonBulkRate, concurrency, retryDelay, retryCount, policy.RequestTimeout, type: "Non-bulk");

			var client = CreateClient(hostname, concurrency, ignoreCertificateErrors);
			return new CiscoCatalystApi(username, password, client, nonBulkPolicy, bulkPolicy, contextName: contextName);
		}

		private static HttpClient CreateClient(string hostname, int concurrency, bool ignoreCertificateErrors)
		{
			// MaxConnectionsPerServer matches the bulkhead's parallel limit, so each request
			// admitted by the policy can get its own connection.
			var httpClientHandler = new HttpClientHandler
			                        {
				                        AllowAutoRedirect = true,
				                        AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip,
				                        MaxConnectionsPerServer = concurrency
			                        };
			if (ignoreCertificateErrors)
			{
				httpClientHandler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => true;
			}

			var uri = FormatUri(hostname);
			var client = new HttpClient(httpClientHandler)
			             {
				             BaseAddress = uri
			             };
			client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
			client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));

			return client;
		}

		private static AsyncPolicy<HttpResponseMessage> CreatePolicy(string hostname, Rate rate, int concurrentRequests, 
		                                                             TimeSpan retryDelay, int retryCount, TimeSpan requestTimeout,
		                                                             string type)
		{
			var uri = FormatUri(hostname);
			var key = $"{uri}/policy?maxRequests={rate.Requests}&period={rate.Period.TotalSeconds}&retryDelay={retryDelay.TotalMilliseconds}&retryCount={retryCount}&requestTimeout={requestTimeout}&concurrency={concurrentRequests}";
			log.InfoFormat("{0} policy: key = {1}", type, key);
			var context = new Context(key);
			// Stays true unless the cache runs the factory delegate below, which only happens when
			// no live entry exists for the key.
			var wasCached = true;
			
			var result = policyCache.Execute(_ =>
			                                 {
				                                 wasCached = false;
				                                 var policyLog = LogManager.GetLogger("CiscoCatalystApi");
				                                 var httpPolicy = HttpPolicySettings.CreateDefault();
				                                 httpPolicy.Retries.MedianFirstRetryDelay = retryDelay;
				                                 httpPolicy.Retries.RetryCount = retryCount;
				                                 httpPolicy.Timeout = new TimeoutPolicySettings { Timeout = requestTimeout };
				                                 // Only 503, 504 and 429 responses are handed to the
				                                 // retry policy as transient; 429 is written as a
				                                 // numeric cast.
				                                 var transients = new HashSet<HttpStatusCode> { HttpStatusCode.ServiceUnavailable, HttpStatusCode.GatewayTimeout, (HttpStatusCode)429 };
				                                 var retryPolicy = HttpPolicyFactory.CreateRetry(httpPolicy.Retries,
				                                                                                 policyLog,
				                                                                                 transients);
				                                 var circuitBreakerPolicy = HttpPolicyFactory.CreateCircuitBreaker(httpPolicy.CircuitBreaker,
				                                                                                                   policyLog);
				                                 // The bulkhead is looked up in the same cache under
				                                 // its own key, which leaves out the rate. Bulk and
				                                 // non-bulk policies for one host and concurrency
				                                 // therefore share a single bulkhead, and the limit
				                                 // covers their combined calls.
				                                 var bulkheadPolicy = CreateBulkheadPolicy(hostname, concurrentRequests);
				                                 var rateLimitPolicy = HttpPolicyFactory.CreateRateLimit(rate.Requests,
				                                                                                         rate.Period);
				                                 var timeoutPolicy = HttpPolicyFactory.CreateTimeout(httpPolicy.Timeout,
				                                                                                     policyLog);
				                                 // The policies go to HttpPolicyFactory.Create in
				                                 // this order.
				                                 var policies = new List<IAsyncPolicy<HttpResponseMessage>>
				                                                {
					                                                retryPolicy,
					                                                circuitBreakerPolicy,
					                                                bulkheadPolicy,
					                                                rateLimitPolicy,
					                                                timeoutPolicy
				                                                };
				                                 return
					                                 HttpPolicyFactory.Create(policies);
			                                 }, context);

			if (wasCached)
			{
				log.Info("\tUsing cached policy");
			}

			log.Info("");

			return result;
		}

		private static AsyncPolicy<HttpResponseMessage> CreateBulkheadPolicy(string hostname, int concurrentRequests)
		{
			var uri = FormatUri(hostname);
			var bulkheadKey = $"{uri}/bulkhead?concurrency={concurrentRequests}";
			log.InfoFormat("\tConcurrency policy: key = {0}", bulkheadKey);
			var bulkheadContext = new Context(bulkheadKey);
			var isBulkheadCached = true;
			var bulkheadPolicy = policyCache.Execute(_ =>
			                                          {
				                                          isBulkheadCached = false;
				                                          var bulkheadSettings = new BulkheadPolicySettings
				                                                                 {
					                                                                 MaxParallelization = concurrentRequests
				                                                                 };
				                                          var result = HttpPolicyFactory.CreateBulkhead(bulkheadSettings);

				                                          return result;
			                                          }, bulkheadContext);
			if (isBulkheadCached)
			{
				log.Info("\t\tUsing cached policy");
			}

			return bulkheadPolicy;
		}

		private static CachePolicy<AsyncPolicy<HttpResponseMessage>> CreatePolicyCache()
		{
			// Each cache entry uses a sliding one-hour lifetime. An entry unused for an hour is
			// dropped, and the next Create builds a fresh policy with reset state.
			var memoryCache = new MemoryCache(new MemoryCacheOptions());
			var memoryCacheProvider = new MemoryCacheProvider(memoryCache);

			var result = Polly.Policy.Cache<AsyncPolicy<HttpResponseMessage>>(memoryCacheProvider, 
				new SlidingTtl(TimeSpan.FromHours(1)));
			
			return result;
		}

		private static Uri FormatUri(string hostname)
		{
			return new Uri("https://" + hostname);
		}

		private static bool IsModelValid(object model)
		{
			var context = new System.ComponentModel.DataAnnotations.ValidationContext(model);
			var results = new List<ValidationResult>();

			// Passing true checks every annotated property rather than only Required ones; each
			// failure message is logged, joined by spaces.
			var isValid = Validator.TryValidateObject(model, context, results, true);
			if (!isValid)
			{
				log.Warn("Policy validation failed: " + string.Join(" ", results));
			}

			return isValid;
		}

		private static readonly ILog log = LogManager.GetLogger(nameof(ApiFactory));
		/// <summary>
		/// Static initializers run in textual order; CreatePolicyCache does not use log, so the
		/// order of these two fields does not matter.
		/// </summary>
		private static readonly CachePolicy<AsyncPolicy<HttpResponseMessage>> policyCache = CreatePolicyCache();
	}
}

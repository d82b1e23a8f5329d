using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using log4net;
using Polly;
using Polly.Contrib.WaitAndRetry;
using Polly.RateLimit;
using Polly.Timeout;

namespace Ralnovex.Driver.Policies
{
    /// <summary>
    /// Builds the Polly policies that guard HTTP calls to an API.
    /// </summary>
    public static class HttpPolicyFactory
    {
        /// <summary>
        /// The answers worth trying again: request timeout, too many requests, and server errors
        /// that pass.
        /// </summary>
        public static readonly ISet<HttpStatusCode> DefaultTransientStatusCodes = new HashSet<HttpStatusCode>
        {
            HttpStatusCode.RequestTimeout, (HttpStatusCode)429, HttpStatusCode.InternalServerError,
            HttpStatusCode.BadGateway, HttpStatusCode.ServiceUnavailable, HttpStatusCode.GatewayTimeout,
        };

        private static PolicyBuilder<HttpResponseMessage> Transient(ISet<HttpStatusCode> transientStatusCodes)
        {
            var codes = transientStatusCodes ?? DefaultTransientStatusCodes;
            return Policy<HttpResponseMessage>
                .Handle<HttpRequestException>()
                .Or<TimeoutRejectedException>()
                .OrResult(response => codes.Contains(response.StatusCode));
        }

        /// <summary>
        /// Tries a failed call again RetryCount times, after delays that grow from about
        /// MedianFirstRetryDelay with jitter; a call the rate limit held back is tried again when
        /// the limit allows.
        /// </summary>
        public static AsyncPolicy<HttpResponseMessage> CreateRetry(RetryPolicySettings settings, ILog log, ISet<HttpStatusCode> transientStatusCodes = null)
        {
            var delays = Backoff.DecorrelatedJitterBackoffV2(settings.MedianFirstRetryDelay, settings.RetryCount).ToArray();
            return Transient(transientStatusCodes).Or<RateLimitRejectedException>().WaitAndRetryAsync(
                settings.RetryCount,
                (attempt, outcome, context) => outcome.Exception is RateLimitRejectedException limited ? limited.RetryAfter : delays[attempt - 1],
                (outcome, delay, attempt, context) =>
                {
                    log?.WarnFormat("{0}: retry {1} in {2} after {3}", context.OperationKey, attempt, delay,
                        outcome.Exception?.Message ?? ((int)outcome.Result.StatusCode).ToString());
                    return System.Threading.Tasks.Task.CompletedTask;
                });
        }

        /// <summary>
        /// Stops calling for BreakDuration when FailureRate of at least MinimumThroughput calls in
        /// a SamplePeriod failed.
        /// </summary>
        public static AsyncPolicy<HttpResponseMessage> CreateCircuitBreaker(CircuitBreakerPolicySettings settings, ILog log) =>
            Transient(null).AdvancedCircuitBreakerAsync(settings.FailureRate, settings.SamplePeriod, settings.MinimumThroughput, settings.BreakDuration,
                (outcome, state, breakDuration, context) => log?.WarnFormat("{0}: circuit open for {1}", context.OperationKey, breakDuration),
                context => log?.InfoFormat("{0}: circuit closed", context.OperationKey),
                () => log?.Info("Circuit half open"));

        public static AsyncPolicy<HttpResponseMessage> CreateBulkhead(BulkheadPolicySettings settings) =>
            Policy.BulkheadAsync<HttpResponseMessage>(settings.MaxParallelization, int.MaxValue);

        /// <summary>
        /// At most Requests in a Period, Burst of them at once; a call over the limit waits until
        /// the limit allows it.
        /// </summary>
        public static AsyncPolicy<HttpResponseMessage> CreateThrottle(ThrottlePolicySettings settings) =>
            Policy<HttpResponseMessage>.Handle<RateLimitRejectedException>()
                .WaitAndRetryForeverAsync((attempt, outcome, context) => ((RateLimitRejectedException)outcome.Exception).RetryAfter, (outcome, delay, context) => System.Threading.Tasks.Task.CompletedTask)
                .WrapAsync(Policy.RateLimitAsync<HttpResponseMessage>(settings.Requests, settings.Period, Math.Max(1, settings.Burst)));

        /// <summary>
        /// At most the given requests in a period, which may all come at once.
        /// </summary>
        public static AsyncPolicy<HttpResponseMessage> CreateRateLimit(int requests, TimeSpan period) =>
            Policy.RateLimitAsync<HttpResponseMessage>(requests, period, requests);

        /// <summary>
        /// Abandons a call (cancelling its token) after Timeout.
        /// </summary>
        public static AsyncPolicy<HttpResponseMessage> CreateTimeout(TimeoutPolicySettings settings, ILog log) =>
            Policy.TimeoutAsync<HttpResponseMessage>(settings.Timeout, TimeoutStrategy.Optimistic,
                (context, timeout, task) =>
                {
                    log?.WarnFormat("{0}: timed out after {1}", context.OperationKey, timeout);
                    return System.Threading.Tasks.Task.CompletedTask;
                });

        /// <summary>
        /// The policies wrapped in order, the first the outermost.
        /// </summary>
        public static AsyncPolicy<HttpResponseMessage> Create(params IAsyncPolicy<HttpResponseMessage>[] policies) => Create((IEnumerable<IAsyncPolicy<HttpResponseMessage>>)policies);

        public static AsyncPolicy<HttpResponseMessage> Create(IEnumerable<IAsyncPolicy<HttpResponseMessage>> policies)
        {
            var list = policies.Where(policy => policy != null).ToArray();
            if (list.Length == 0)
            {
                return Policy.NoOpAsync<HttpResponseMessage>();
            }

            return list.Length == 1 ? Policy.WrapAsync(list[0], Policy.NoOpAsync<HttpResponseMessage>()) : Policy.WrapAsync(list);
        }

        /// <summary>
        /// Retry, circuit breaker, bulkhead, throttle and timeout from the settings.
        /// </summary>
        public static AsyncPolicy<HttpResponseMessage> Create(HttpPolicySettings settings, ILog log) =>
            Create(CreateRetry(settings.Retries, log), CreateCircuitBreaker(settings.CircuitBreaker, log), CreateBulkhead(settings.Bulkhead),
                CreateThrottle(settings.Throttle), CreateTimeout(settings.Timeout, log));

        /// <summary>
        /// A policy shared by several callers, with this caller's own limit of parallel calls
        /// inside it.
        /// </summary>
        public static AsyncPolicy<HttpResponseMessage> Create(IAsyncPolicy<HttpResponseMessage> policy, int maxConcurrentRequests) =>
            Create(policy, CreateBulkhead(new BulkheadPolicySettings { MaxParallelization = maxConcurrentRequests }));
    }
}

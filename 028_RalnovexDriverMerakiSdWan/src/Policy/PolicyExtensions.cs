/*
 * Converts a Policy into the settings object for the HTTP policy pipeline. It maps concurrency,
 * timeout, retry and throttle values across and adds fixed circuit-breaker values.
 */
using Ralnovex.Driver.Policies;

namespace Ralnovex.Driver.Meraki.SdWan.Policy
{
    internal static class PolicyExtensions
    {
        /// <summary>
        /// With Policy.Default, this gives a bulkhead of 8, 7 retries starting near 2 seconds, a
        /// 90-second timeout, and 8 requests per second with a burst of 5.
        /// </summary>
        public static HttpPolicySettings CreateSettings(this Policy policy)
        {
            // The circuit-breaker values are constants rather than policy fields: a 0.60 failure
            // rate over one minute with at least 10 calls, then a 30-second break.
            return new HttpPolicySettings
            {
                Bulkhead = new BulkheadPolicySettings
                {
                    MaxParallelization = policy.Request.Concurrency,
                },
                CircuitBreaker = new CircuitBreakerPolicySettings
                {
                    FailureRate = 0.60,
                    SamplePeriod = System.TimeSpan.FromMinutes(1),
                    MinimumThroughput = 10,
                    BreakDuration = System.TimeSpan.FromSeconds(30),
                },
                Retries = new RetryPolicySettings
                {
                    RetryCount = policy.Retry.Count,
                    MedianFirstRetryDelay = policy.Retry.Delay,
                },
                Timeout = new TimeoutPolicySettings
                {
                    Timeout = policy.Request.Timeout
                },
                Throttle = new ThrottlePolicySettings
                {
                    Burst = policy.Throttle.Burst,
                    Period = policy.Throttle.Period,
                    Requests = policy.Throttle.Requests
                }
            };
        }
    }
}

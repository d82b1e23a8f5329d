using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Ralnovex.Driver.Policies
{
    /// <summary>
    /// How calls to an API are guarded: retries, a circuit breaker, a limit on parallel calls, a
    /// request rate and a timeout.
    /// </summary>
    public sealed class HttpPolicySettings
    {
        public BulkheadPolicySettings Bulkhead { get; set; }

        public CircuitBreakerPolicySettings CircuitBreaker { get; set; }

        public RetryPolicySettings Retries { get; set; }

        public TimeoutPolicySettings Timeout { get; set; }

        public ThrottlePolicySettings Throttle { get; set; }

        public static HttpPolicySettings CreateDefault() => new HttpPolicySettings
        {
            Bulkhead = new BulkheadPolicySettings { MaxParallelization = 8 },
            CircuitBreaker = new CircuitBreakerPolicySettings { FailureRate = 0.5, SamplePeriod = TimeSpan.FromSeconds(60), MinimumThroughput = 10, BreakDuration = TimeSpan.FromSeconds(30) },
            Retries = new RetryPolicySettings { RetryCount = 3, MedianFirstRetryDelay = TimeSpan.FromSeconds(1) },
            Timeout = new TimeoutPolicySettings { Timeout = TimeSpan.FromSeconds(30) },
            Throttle = new ThrottlePolicySettings { Requests = 10, Period = TimeSpan.FromSeconds(1), Burst = 10 },
        };

        /// <summary>
        /// The key under which the policies for one API, caller and these settings are kept: a
        /// hash, so that the credentials in the headers or meta data never show in it.
        /// </summary>
        public string CreatePolicyKey(Uri uri, IDictionary<string, string> headers = null, IDictionary<string, string> meta = null)
        {
            string Join(IDictionary<string, string> values) =>
                values == null ? string.Empty : string.Join("&", values.OrderBy(pair => pair.Key, StringComparer.Ordinal).Select(pair => pair.Key + "=" + pair.Value));

            var text = string.Join("|", uri?.GetLeftPart(UriPartial.Path), Join(headers), Join(meta),
                Bulkhead?.MaxParallelization, CircuitBreaker?.FailureRate, CircuitBreaker?.SamplePeriod, CircuitBreaker?.MinimumThroughput, CircuitBreaker?.BreakDuration,
                Retries?.RetryCount, Retries?.MedianFirstRetryDelay, Timeout?.Timeout, Throttle?.Requests, Throttle?.Period, Throttle?.Burst);
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }

    public sealed class BulkheadPolicySettings
    {
        public int MaxParallelization { get; set; }
    }

    public sealed class CircuitBreakerPolicySettings
    {
        /// <summary>
        /// The share of failed calls (0 to 1) in a sample period that opens the circuit.
        /// </summary>
        public double FailureRate { get; set; }

        public TimeSpan SamplePeriod { get; set; }

        public int MinimumThroughput { get; set; }

        public TimeSpan BreakDuration { get; set; }
    }

    public sealed class RetryPolicySettings
    {
        public int RetryCount { get; set; }

        public TimeSpan MedianFirstRetryDelay { get; set; }
    }

    public sealed class TimeoutPolicySettings
    {
        public TimeSpan Timeout { get; set; }
    }

    public sealed class ThrottlePolicySettings
    {
        public int Requests { get; set; }

        public TimeSpan Period { get; set; }

        public int Burst { get; set; }
    }
}

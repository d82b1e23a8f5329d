/*
 * Holds throttling, timeout and retry settings for calls to the controller, read from JSON and
 * checked with data-annotation validation. IsValid checks the top-level attributes and then,
 * through Validate, the two nested ApiPolicy objects. Two instances are equal when every setting
 * matches, and the nested policies are compared through their own Equals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.Api
{
    public sealed class Policy : IValidatableObject
    {
        /// <summary>
        /// Builds a new instance on every read, so changing one copy never affects another. Its
        /// values are 100 non-bulk requests per second, 48 bulk requests per minute, 25 + 75 = 100
        /// concurrent requests, a 30-second timeout, and 5 retries 5000 ms apart. These values come
        /// from this property, not from the DefaultValue attributes: JSON that omits
        /// concurrentRequests is populated with 16, not 100.
        /// </summary>
        public static Policy Default => new Policy
        {
            NonBulkApi = new ApiPolicy(new Rate
            {
                Requests = 100,
                Period = TimeSpan.FromSeconds(1),
            }),
            ConcurrentRequests = 25 + 75,

            BulkApi = new ApiPolicy(new Rate
            {
                Requests = 48,
                Period = TimeSpan.FromMinutes(1),
            }),
            RequestTimeout = TimeSpan.FromSeconds(30),
            RetryCount = 5,
            RetryDelayMilliseconds = 5000,
        };

        /// <summary>
        /// The maximum number of concurrent requests to Cisco API per NMS instance.
        /// </summary>
        [JsonProperty("concurrentRequests", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(16)]
        [Range(1, int.MaxValue)]
        public int ConcurrentRequests { get; set; }

        /// <summary>
        /// The timeout for requests.
        /// </summary>
        [JsonProperty("requestTimeout", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(typeof(TimeSpan), "00:00:30"), Required]
        public TimeSpan RequestTimeout { get; set; }

        /// <summary>
        /// The number of retry attempts.
        /// </summary>
        [JsonProperty("retryCount", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(5)]
        [Range(1, int.MaxValue)]
        public int RetryCount { get; set; }

        /// <summary>
        /// The delay in milliseconds between retry attempts.
        /// </summary>
        [JsonProperty("retryDelayMilliseconds", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(5000)]
        [Range(1, int.MaxValue)]
        public int RetryDelayMilliseconds { get; set; }

        /// <summary>
        /// The API rate limit for bulk calls.
        /// </summary>
        [JsonProperty("bulkApi"), Required]
        public ApiPolicy BulkApi { get; set; }

        /// <summary>
        /// The API rate limit for non-bulk calls.
        /// </summary>
        [JsonProperty("nonBulkApi"), Required]
        public ApiPolicy NonBulkApi { get; set; }

        /// <summary>
        /// Runs with validateAllProperties set to true, so the Range checks run as well as
        /// Required. Required on the TimeSpan always passes because a struct is never null. Only
        /// the boolean is returned, and the individual results are discarded.
        /// </summary>
        public bool IsValid()
        {
            var results = new List<ValidationResult>();
            bool valid = Validator.TryValidateObject(this, new ValidationContext(this), results, true);
            return valid;
        }

        /// <summary>
        /// Validator calls this only after the property attributes pass, so when it is reached from
        /// IsValid, BulkApi and NonBulkApi are non-null. A direct call with either one null would
        /// throw from the ValidationContext constructor.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(BulkApi, new ValidationContext(BulkApi), results, true);
            Validator.TryValidateObject(NonBulkApi, new ValidationContext(NonBulkApi), results, true);
            return results;
        }

        /// <summary>
        /// Assumes other is non-null, which the type check in the public Equals ensures.
        /// </summary>
        bool Equals(Policy other)
        {
            return ConcurrentRequests == other.ConcurrentRequests && RequestTimeout.Equals(other.RequestTimeout) && RetryCount == other.RetryCount && RetryDelayMilliseconds == other.RetryDelayMilliseconds && Equals(BulkApi, other.BulkApi) && Equals(NonBulkApi, other.NonBulkApi);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The type check rejects null and other types before the cast.
            return obj is Policy && Equals((Policy)obj);
        }

        public override int GetHashCode()
        {
            // A constant hash agrees with Equals for any pair, even after the mutable settings
            // change, but every Policy shares one hash bucket.
            return 0;
        }
    }
}

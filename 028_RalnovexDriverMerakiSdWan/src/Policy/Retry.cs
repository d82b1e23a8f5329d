/*
 * Retry count and first delay, read from JSON, checked by range attributes and compared by value.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;

namespace Ralnovex.Driver.Meraki.SdWan.Policy
{
    [DebuggerDisplay("Retries {Count} requests with a first delay of {Delay}")]
    public sealed class Retry
    {
        /// <summary>
        /// Must be at least 1; with Include handling, a count missing from JSON stays 0 and fails
        /// that range.
        /// </summary>
        [JsonProperty("count", DefaultValueHandling = DefaultValueHandling.Include)]
        [DefaultValue(7)]
        [Range(1, int.MaxValue)]
        public int Count { get; set; }

        /// <summary>
        /// A delay missing from JSON remains TimeSpan.Zero, which is below the one-millisecond
        /// minimum.
        /// </summary>
        [JsonProperty("delay", DefaultValueHandling = DefaultValueHandling.Include)]
        [DefaultValue(typeof(TimeSpan), "00:00:02")]
        [Range(typeof(TimeSpan), "00:00:00.001", "24:00:00")]
        public TimeSpan Delay { get; set; }

        public override bool Equals(object obj)
        {
            // Returns early for self-comparison; null or a non-Retry argument fails the pattern
            // and gives false.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is Retry cast && Equals(cast);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // A constant hash stays consistent with value equality even after properties change.
            return 0;
        }

        private bool Equals(Retry other)
        {
            // Example: count 7 with 2 seconds equals another 7 with 2 seconds, but not 7 with 3
            // seconds.
            return Count == other.Count && Delay.Equals(other.Delay);
        }
    }
}

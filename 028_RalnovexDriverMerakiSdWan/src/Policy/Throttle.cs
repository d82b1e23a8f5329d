/*
 * Throttle settings: how many requests per period, with a burst allowance, compared by value.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;

namespace Ralnovex.Driver.Meraki.SdWan.Policy
{
    [DebuggerDisplay("{Requests} requests per {Period}")]
    public sealed class Throttle
    {
        /// <summary>
        /// At least 1. These properties omit DefaultValueHandling, which leaves Json.NET on its
        /// default, Include.
        /// </summary>
        [JsonProperty("burst")]
        [Range(1, int.MaxValue)]
        [DefaultValue(5)]
        public int Burst { get; set; }

        /// <summary>
        /// With Policy.Default, a period of one second pairs with 8 requests for a rate of 8 per
        /// second.
        /// </summary>
        [JsonProperty("period")]
        [Range(typeof(TimeSpan), "00:00:00.001", "24:00:00")]
        [DefaultValue(typeof(TimeSpan), "00:00:01")]
        public TimeSpan Period { get; set; }

        /// <summary>
        /// Policy.Default sets 8 here, while the DefaultValue attribute says 5; the attribute does
        /// not populate the value when reading.
        /// </summary>
        [JsonProperty("requests")]
        [Range(1, int.MaxValue)]
        [DefaultValue(5)]
        public int Requests { get; set; }

        public override bool Equals(object obj)
        {
            // Self-comparison short-circuits; null or a non-Throttle argument fails the pattern
            // and returns false.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is Throttle cast && Equals(cast);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Constant, so value-equal throttles always hash alike.
            return 0;
        }

        private bool Equals(Throttle other)
        {
            // All three fields must match; 8 per second with burst 5 differs from 8 per second
            // with burst 4.
            return Burst == other.Burst && Period.Equals(other.Period) && Requests == other.Requests;
        }
    }
}

/*
 * Per-request limits, meaning parallel request count and timeout, compared by value.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.Meraki.SdWan.Policy
{
    public sealed class Request
    {
        /// <summary>
        /// With Include, Json.NET writes the value even when it equals the default but does not
        /// fill it when reading, so missing concurrency stays 0 and Range rejects it.
        /// </summary>
        [JsonProperty("concurrency", DefaultValueHandling = DefaultValueHandling.Include)]
        [DefaultValue(8)]
        [Range(1, int.MaxValue)]
        public int Concurrency { get; set; }

        /// <summary>
        /// The range runs from one millisecond upward; a missing JSON value leaves TimeSpan.Zero,
        /// which falls below that range.
        /// </summary>
        [JsonProperty("timeout", DefaultValueHandling = DefaultValueHandling.Include)]
        [DefaultValue(typeof(TimeSpan), "00:00:10")]
        [Range(typeof(TimeSpan), "00:00:00.001", "24:00:00")]
        public TimeSpan Timeout { get; set; }
        
        public override bool Equals(object obj)
        {
            // Self-comparison returns early; a null or other type fails the pattern and yields
            // false.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is Request cast && Equals(cast);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Constant, so equal requests always share a hash despite mutable properties.
            return 0;
        }

        private bool Equals(Request other)
        {
            // TimeSpan equality compares ticks exactly, so 90 seconds and 90.0001 seconds differ.
            return Concurrency == other.Concurrency && Timeout.Equals(other.Timeout);
        }
    }
}

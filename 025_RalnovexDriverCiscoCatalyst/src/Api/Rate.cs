using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.CiscoCatalyst.Api
{
    /// <summary>
    /// At most Requests calls within each Period. Period must lie between 1 ms and 24 h, and
    /// Requests must be at least 1.
    /// </summary>
    [DebuggerDisplay("{Requests} requests per {Period}")]
    public sealed class Rate
    {
        /// <summary>
        /// The period within which the number of requests must not exceed the limit.
        /// </summary>
        [JsonProperty("period"), Range(typeof(TimeSpan), "00:00:00.001", "24:00:00")]
        public TimeSpan Period { get; set; }

        /// <summary>
        /// The maximum number of requests to Cisco. Go to the available API portal at: {host-ip}:{port}/apiportal/apiDoc.html?id=device-inventory-api-resources
        /// for details.
        /// </summary>
        [JsonProperty("requests"), Range(1, int.MaxValue)]
        public int Requests { get; set; }

        bool Equals(Rate other)
        {
            return Period.Equals(other.Period) && Requests == other.Requests;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is Rate && Equals((Rate) obj);
        }

        /// <summary>
        /// Constant for the same reason as in Policy: the properties are mutable but take part in
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}

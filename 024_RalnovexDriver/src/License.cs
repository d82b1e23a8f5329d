/*
 * Describes one license by expiry date, name, state and type, writing State and Type to JSON as
 * enum names, and compares licenses by value across all four fields.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ralnovex.Driver
{
    public sealed class License
    {
        [JsonProperty("expiryDate")]
        public DateTime? ExpiryDate { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("state"), JsonConverter(typeof(StringEnumConverter))]
        public LicenseState State { get; set; }

        [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
        public LicenseType Type { get; set; }

        private bool Equals(License other)
        {
            return ExpiryDate.Equals(other.ExpiryDate) && Name == other.Name && State == other.State && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            return obj is License other && Equals(other);
        }

        /// <summary>
        /// A constant hash keeps consistency with Equals while making every license collide.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}

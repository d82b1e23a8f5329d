/*
 * Holds a host's description, address, model, serial, restart time, licenses and versions as
 * camel-case JSON, with value equality over every field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralnovex.Driver
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public sealed class HostDetails : IEquatable<HostDetails>
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("ip")]
        public string IP { get; set; }

        [JsonProperty("lastRestarted")]
        public DateTime? LastRestarted { get; set; }

        [JsonProperty("licenses")]
        public List<License> Licenses { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("serial")]
        public string Serial { get; set; }

        [JsonProperty("versions")]
        public List<string> Versions { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            return obj is HostDetails other && Equals(other);
        }

        /// <summary>
        /// A constant hash stays consistent with Equals even as fields change, but all instances
        /// share one bucket in hashed collections.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Strings compare ordinally, LastRestarted is equal when both are null, and the two lists
        /// resolve to the more specific sequence overloads below rather than object.Equals.
        /// </summary>
        public bool Equals(HostDetails other)
        {
            if (ReferenceEquals(null, other)) return false;

            return string.Equals(Description, other.Description) &&
                   string.Equals(Name, other.Name) &&
                   string.Equals(IP, other.IP) &&
                   LastRestarted.Equals(other.LastRestarted) &&
                   Equals(Licenses, other.Licenses) &&
                   string.Equals(Model, other.Model) &&
                   string.Equals(Serial, other.Serial) &&
                   Equals(Versions, other.Versions);
        }

        /// <summary>
        /// The same list or both null count as equal; otherwise items must match in order, so
        /// ["a","b"] differs from ["b","a"].
        /// </summary>
        private static bool Equals(IEnumerable<string> x, IEnumerable<string> y)
        {
            if (x == y) return true;
            if (x == null || y == null) return false;

            return x.SequenceEqual(y, StringComparer.Ordinal);
        }

        /// <summary>
        /// Same rule for licenses, each pair compared by License.Equals.
        /// </summary>
        private static bool Equals(IEnumerable<License> x, IEnumerable<License> y)
        {
            if (x == y) return true;
            if (x == null || y == null) return false;

            return x.SequenceEqual(y);
        }
    }
}

/*
 * Identifies a location by an id checked with Validate.Id at construction and unchangeable
 * afterwards, plus a settable Name.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public sealed class Location
    {
        /// <summary>
        /// JSON writes the id from this private field under "id".
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never), JsonProperty("id")]
        private string id;

        public Location(string id)
        {
            Validate.Id(id);
            this.id = id;
        }
        
        //using ignore here because even with DebuggerBrowsable(DebuggerBrowsableState.Never), 
        //the properties on the JsonProperty id are still included in the JSON
        [JsonIgnore]
        public string Id => id;

        public string Name { get; set; }

        private bool Equals(Location other)
        {
            return Id == other.Id && Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            return obj is Location other && Equals(other);
        }

        /// <summary>
        /// Hashing only Id stays consistent with Equals, since equal locations have equal ids, and
        /// editing Name leaves the hash unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}

using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    /// <summary>
    /// An identifier for a member of a HA cluster.
    /// </summary>
    [DebuggerDisplay("Name: {" + nameof(Name) + "} Oid: {" + nameof(Oid) + "} Serial: {" + nameof(Serial) + "}")]
    public class HighAvailabilitySlave {
        /// <summary>
        /// Kept as a string, unlike Oid, which is an integer.
        /// </summary>
        [JsonProperty("did")]
        public string Did { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Performance is much better with a list of <see cref="Oid"/> values than a list of <see cref="Name"/> values.
        /// </summary>
        [JsonProperty("oid")]
        public int Oid { get; set; }

        /// <summary>
        /// Serial number, from the "sn" field.
        /// </summary>
        [JsonProperty("sn")]
        public string Serial { get; set; }
    }
}

/*
 * Describes a network by its id, name, owning organization, time zone and set of product types.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("Id: {Id,nq} Name: {Name,nq}")]
    public sealed class NetworkDto : IdentifiableObject
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The organization identifier to which the network belongs.
        /// </summary>
        [JsonProperty("organizationId")]
        public string OrganizationId { get; set; }

        /// <summary>
        /// This is a HashSet, so repeated product types collapse into one. With the default
        /// comparer, a membership check needs an exact, case-sensitive match.
        /// </summary>
        [JsonProperty("productTypes")]
        public HashSet<string> ProductTypes { get; set; }

        [JsonProperty("timeZone")]
        public string TimeZone { get; set; }
    }
}

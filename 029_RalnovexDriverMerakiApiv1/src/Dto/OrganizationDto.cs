/*
 * Describes an organization: its id from IdentifiableObject, name, url and nested licensing
 * details held in OrganizationLicenseDto.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [DebuggerDisplay("{Id} {Name}")]
    public sealed class OrganizationDto : IdentifiableObject
    {
        [JsonProperty("licensing")]
        public OrganizationLicenseDto Licensing { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}

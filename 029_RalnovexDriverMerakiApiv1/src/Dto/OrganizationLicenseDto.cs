/*
 * Holds the model string of an organization license read from JSON, and flags the co-term model
 * regardless of letter case.
 */
using System;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    [System.Diagnostics.DebuggerDisplay("{Model}")]
    public sealed class OrganizationLicenseDto
    {
        [Newtonsoft.Json.JsonIgnore]
        public bool IsCoTerm => string.Equals(Model, "co-term", StringComparison.OrdinalIgnoreCase);

        [Newtonsoft.Json.JsonProperty("model")]
        public string Model { get; set; }
    }
}

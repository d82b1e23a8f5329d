/*
 * Holds the per-model device totals of an overview as a list of DeviceCount entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class DeviceOverviewDto
    {
        [JsonProperty("counts")]
        public List<DeviceCount> Counts { get; set; }
    }
}

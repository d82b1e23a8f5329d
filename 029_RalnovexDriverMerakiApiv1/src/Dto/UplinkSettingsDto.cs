/*
 * Holds uplink bandwidth limits keyed by name; JSON binds by property name.
 */
using System.Collections.Generic;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public sealed class UplinkSettingsDto
    {
        public Dictionary<string, BandwidthLimitDto> BandwidthLimits { get; set; }
    }
}

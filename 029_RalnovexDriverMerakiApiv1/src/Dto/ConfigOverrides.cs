/*
 * These properties have no JsonProperty attributes, so they bind by their own names; the nullable
 * VLANs stay null when absent.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.Api.v1.Dto
{
    public class ConfigOverrides
    {
        public string type { get; set; }
        public int? vlan { get; set; }
        public int? voiceVlan { get; set; }
        public string allowedVlans { get; set; }
    }
}

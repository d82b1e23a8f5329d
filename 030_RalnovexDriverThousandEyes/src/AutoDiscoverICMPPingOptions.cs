/*
 * Two-state switch for ICMP ping auto-discovery, with a display name for each value.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.ThousandEyes
{
    public enum AutoDiscoverICMPPingOptions
    {
        [Display(Name = "None")]
        None = 0,

        [Display(Name = "Enabled")]
        Enabled
    }
}

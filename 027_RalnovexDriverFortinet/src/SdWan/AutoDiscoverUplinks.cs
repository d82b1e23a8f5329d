/*
 * Uplink auto-discovery choice: none, or WANs, labelled through Display attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.Fortinet.SdWan
{
    public enum AutoDiscoverUplinks
    {
        [Display(Name = "None")]
        None,
        [Display(Name = "WANs")]
        Wans
    }
}

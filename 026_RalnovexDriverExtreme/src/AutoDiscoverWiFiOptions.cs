/*
 * Two-state WiFi auto-discovery setting, each member displayed under its own name.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.Extreme
{
    public enum AutoDiscoverWiFiOptions
    {
        [Display(Name = nameof(None))]
        None,

        [Display(Name =nameof(Enabled))]
        Enabled
    }
}

/*
 * Two-state switch for HTTP server auto-discovery, with a display name for each value.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.ThousandEyes
{
    public enum AutoDiscoverHttpServerOptions
    {
        [Display(Name = "None")]
        None = 0,

        [Display(Name = "Enabled")]
        Enabled
    }
}

/*
 * Choices for auto-discovering tunnel watches. The third option adds performance tests, with
 * Display names as UI labels.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.Fortinet.SdWan
{
    public enum AutoDiscoverTunnelWatchesOptions
    {
        [Display(Name = "None")]
        None,
        [Display(Name = "Tunnels")]
        Tunnels,
        [Display(Name = "Tunnels with perf tests")]
        TunnelsAndPerformanceTests
    }
}

/*
 * Tunnel auto-discovery choices with user-facing Display labels; None is the default.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan;

public enum AutoDiscoverTunnelWatchesOptions {
    [Display(Name = "None")] None,
    [Display(Name = "Tunnels")] Tunnels,
    [Display(Name = "Tunnels with perf tests")] TunnelsAndPerformanceTests,
}

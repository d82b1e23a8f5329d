/*
 * Enumerations for discovery and polling choices. Each member carries a Display name from
 * DataAnnotations as its label, and None is 0 in every enum, so a default-initialized setting
 * means off.
 */
using System.ComponentModel.DataAnnotations;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public enum AutoDiscoverCameraOptions
    {
        [Display(Name = "None")]
        None = 0,
        [Display(Name = "Enabled")]
        Enabled = 1,
    }

    public enum AutoDiscoverSensorsOptions
    {
        [Display(Name = "None")]
        None = 0,
        [Display(Name = "Enabled")]
        Enabled = 1,
    }

    public enum AutoDiscoverSwitchesOptions
    {
        [Display(Name = "None")]
        None = 0,
        [Display(Name = "Enabled")]
        Enabled = 1,
        /// <summary>
        /// A third level beyond Enabled that also asks for per-port detail.
        /// </summary>
        [Display(Name = "Enabled with port detail")]
        EnabledWithPortDetail = 2,
    }

    public enum AutoDiscoverTunnelWatchesOptions
    {
        [Display(Name = "None")]
        None = 0,
        [Display(Name = "Tunnels")]
        Tunnels = 1,
        /// <summary>
        /// The display label shortens this member's name, so settings stored by name use
        /// TunnelsAndPerformanceTests.
        /// </summary>
        [Display(Name = "Tunnels with perf tests")]
        TunnelsAndPerformanceTests = 2
    }

    public enum AutoDiscoverWiFiOptions
    {
        [Display(Name = "None")]
        None = 0,
        [Display(Name = "Enabled")]
        Enabled = 1,
    }

    /// <summary>
    /// The member name UplinksAndPerformanceTests differs from its label, so the label cannot be
    /// used to find the member by name.
    /// </summary>
    public enum PollingMethod
    {
        [Display(Name = "None")]
        None = 0,
        [Display(Name = "Enabled")]
        Enabled = 1,
        [Display(Name = "Enabled with perf tests")]
        UplinksAndPerformanceTests = 2,
    }
}

/*
 * Selectable polling intervals with display labels.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan;

public enum PollingInterval {
    /// <summary>
    /// Each member's numeric value equals its label, so casting to int gives the number directly;
    /// for example, Ten is 10.
    /// </summary>
    [Display(Name = "1")] One = 1,
    [Display(Name = "3")] Three = 3,
    [Display(Name = "5")] Five = 5,
    [Display(Name = "10")] Ten = 10,
    [Display(Name = "15")] Fifteen = 15,
    [Display(Name = "20")] Twenty = 20,
    [Display(Name = "30")] Thirty = 30
}

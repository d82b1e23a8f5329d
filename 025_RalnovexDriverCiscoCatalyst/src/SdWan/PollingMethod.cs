/*
 * Polling choice: None, the default, or through the API.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan;

public enum PollingMethod {
    [Display(Name = "None")] None,
    [Display(Name = "API")] Api
}

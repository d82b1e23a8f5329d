/*
 * Operational interface state; Unknown, value 0, is the unset default.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto;

public enum IfOperStatus {
    Unknown,
    Up,
    Down,
    Ready,
}

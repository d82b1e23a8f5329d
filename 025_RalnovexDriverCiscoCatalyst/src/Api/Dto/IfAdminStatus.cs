/*
 * Administrative interface state; Unknown, value 0, is the unset default.
 */
namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto;

public enum IfAdminStatus {
    Unknown,
    Up,
    Down,
    Testing,
}

/*
 * Interface address family; Unknown, being 0, is the default when unset.
 */
namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto;

public enum AfType {
    Unknown,
    IPv4,
    IPv6,
}

/*
 * Kinds of SD-WAN device; Unknown, value 0, is the unset default.
 */
namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto;

public enum DeviceType {
    Unknown,
    vManage,
    vSmart,
    vBond,
    vEdge,
}

/*
 * Role of an interface port; Unknown, value 0, is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Driver.CiscoCatalyst.Api.Dto;

public enum PortType {
    Unknown,
    Loopback,
    Service,
    Transport,
    Mgmt
}

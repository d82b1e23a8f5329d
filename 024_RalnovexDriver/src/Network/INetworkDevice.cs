/*
 * Network device contract exposing its interfaces and tunnels as collections.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Network
{
    public interface INetworkDevice
    {
        NetworkInterfaceCollection Interfaces { get; }

        TunnelCollection Tunnels { get; }
    }
}

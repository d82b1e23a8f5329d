using System.Diagnostics.CodeAnalysis;
using Ralnovex.Driver.Attributes;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Network
{
    /// <summary>
    /// Unknown comes first, so it is the default value.
    /// </summary>
    public enum NetworkInterfaceType
    {
        Unknown,
        Uplink,
        Cellular,

        // The Meraki driver's name for a wired uplink.
        Wired = Uplink
    }

    /// <summary>
    /// Unknown comes first, so it is the default value.
    /// </summary>
    public enum NetworkInterfaceStatus
    {
        Unknown,
        Down,
        Up,
        Disconnected,
        Dormant,

        // The Meraki driver's name for a disconnected interface.
        NotConnected = Disconnected
    }
}

/*
 * Device contract that also exposes a settable MAC address.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Network
{
    public interface IWirelessAccessPoint : IDevice
    {
        string MacAddress { get; set; }
    }
}

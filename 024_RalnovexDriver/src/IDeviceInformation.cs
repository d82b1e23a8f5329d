/*
 * Exposes host details through a read-only Host property.
 */
using Ralnovex.Driver.Network;

namespace Ralnovex.Driver
{
    public interface IDeviceInformation
    {
        HostDetails Host { get; }
    }
}

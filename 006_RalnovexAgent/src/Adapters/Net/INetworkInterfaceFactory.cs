/*
 * Returns the host's network interfaces as an array, behind a replaceable interface.
 */
using System.Net.NetworkInformation;

namespace Ralnovex.Agent.Adapters.Net {
    public interface INetworkInterfaceFactory {
        NetworkInterface[] GetAllNetworkInterfaces();
    }
}

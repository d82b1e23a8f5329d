/*
 * Lists the machine's network interfaces as INetworkInterface adapters, one per interface, in the
 * order the framework returns them.
 */
using System.Linq;
using System.Net.NetworkInformation;
// ReSharper disable once CheckNamespace

namespace Ralnovex.Common.Utils.Adapters.Net
{
    public class NetworkInterfaceFactory
    {
        /// <summary>
        /// Virtual, so a subclass can replace the real enumeration.
        /// </summary>
        public virtual INetworkInterface[] GetAllNetworkInterfaces()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            var networkInterfaces = interfaces.Select<NetworkInterface, INetworkInterface>(i => new NetworkInterfaceAdapter(i)).ToArray();
            return networkInterfaces;
        }
    }
}

/*
 * Presents a System.Net.NetworkInformation.NetworkInterface as INetworkInterface. Each property
 * reads the wrapped interface on every access. Instances come from NetworkInterfaceFactory, since
 * this type is internal.
 */
using System;
using System.Net.NetworkInformation;

// ReSharper disable once CheckNamespace
namespace Ralnovex.Common.Utils.Adapters.Net
{
    internal sealed class NetworkInterfaceAdapter : INetworkInterface
    {
        private readonly NetworkInterface networkInterface;

        /// <summary>
        /// A null interface is rejected here so the property getters never have to check.
        /// </summary>
        public NetworkInterfaceAdapter(NetworkInterface networkInterface)
        {
            if (networkInterface == null)
            {
                throw new ArgumentNullException(nameof(networkInterface));
            }

            this.networkInterface = networkInterface;
        }

        public string Description { get { return networkInterface.Description; } }

        public string Id { get { return networkInterface.Id; } }

        public bool IsReceiveOnly { get { return networkInterface.IsReceiveOnly; } }

        public string Name { get { return networkInterface.Name; } }

        public NetworkInterfaceType NetworkInterfaceType { get { return networkInterface.NetworkInterfaceType; } }

        public OperationalStatus OperationalStatus { get { return networkInterface.OperationalStatus; } }

        /// <summary>
        /// Forwarded unchanged from the wrapped interface, with no unit conversion.
        /// </summary>
        public long Speed { get { return networkInterface.Speed; } }
    }
}

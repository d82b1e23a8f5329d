/*
 * Stores an IPv4 address as one uint, so equality and hashing compare a single number. It converts
 * back to IPAddress for display and for DTOs.
 */
using System;
using System.Net;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
    public struct IPAddressSlim : IEquatable<IPAddressSlim>
    {
        /// <summary>
        /// A shared instance built from IPAddress.None and exposed through None.
        /// </summary>
        private static readonly IPAddressSlim none = new IPAddressSlim(IPAddress.None);

        private readonly uint address;

        public static IPAddressSlim None => none;

        public IPAddressSlim(IPAddress ipAddress)
        {
            if (ipAddress == null)
            {
                throw new System.ArgumentNullException(nameof(ipAddress));
            }

            // Rejects IPv6 and any other family, since only IPv4 fits in the uint.
            if (ipAddress.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                throw new System.ArgumentException("Only IPv4 addresses are supported.", nameof(ipAddress));
            }

            address = IPAddressHelpers.AddressFromIPAddress(ipAddress);
        }

        public IPAddressSlim(uint address)
        {
            this.address = address;
        }

        public IPAddress ToIPAddress()
        {
            // The uint widens to the long overload of the IPAddress constructor.
            return new IPAddress(address);
        }

        public override bool Equals(object obj)
        {
            return obj is IPAddressSlim slim && Equals(slim);
        }

        public bool Equals(IPAddressSlim other)
        {
            // Equality compares only the stored number.
            return address == other.address;
        }

        public override int GetHashCode()
        {
            return address.GetHashCode();
        }

        public override string ToString()
        {
            return new IPAddress(address).ToString();
        }
    }
}

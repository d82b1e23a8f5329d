/*
 * WatchKey pairs an IP address with an optional interface index and compares by value, so it can
 * key the watch lookup. WatchKeyFactory builds a WatchKey from a configured watch after parsing
 * the watch's address text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Ralnovex.NetFlow.Contracts.AppVis;

namespace Ralnovex.Agent.Modules.NetFlow.AppVis
{
    internal sealed class WatchKey
    {
        public WatchKey(IPAddress address, int? interfaceIndex)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            Address = address;
            InterfaceIndex = interfaceIndex;
        }

        public IPAddress Address { get; }
        public int? InterfaceIndex { get; }

        private bool Equals(WatchKey other)
        {
            // Address equality uses IPAddress.Equals, and a null InterfaceIndex equals only
            // another null.
            return Equals(Address, other.Address) && InterfaceIndex == other.InterfaceIndex;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is WatchKey && Equals((WatchKey) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiply-and-XOR combines both fields, and unchecked lets the multiplication
                // wrap instead of throwing.
                return ((Address != null ? Address.GetHashCode() : 0)*397) ^ InterfaceIndex.GetHashCode();
            }
        }
    }

    internal sealed class WatchKeyFactory
    {
        public WatchKey Create(AppVisWatch watch)
        {
            if (watch == null)
            {
                throw new ArgumentNullException("watch");
            }

            // An unparseable string and a parsed non-IPv4 address such as an IPv6 one both throw
            // ArgumentException.
            if (!IPAddress.TryParse(watch.Address, out var address)
                || address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("The watch address is invalid", "watch");
            }
            return new WatchKey(address, watch.InterfaceIndex);
        }
    }
}

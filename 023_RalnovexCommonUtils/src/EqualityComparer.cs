using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Ralnovex.Common.Utils
{
    public static class EqualityComparer
    {
        /// <summary>
        /// Compares two IPAdresses. IPv4 addresses are compared by their numeric address value; other address families use the default equality.
        /// </summary>
        public static bool Equals(IPAddress x, IPAddress y)
        {
            if (ReferenceEquals(x, y)) return true;
            // Addresses from different families are never equal, even when one maps the other.
            if (x == null || y == null || x.AddressFamily != y.AddressFamily) return false;

            if (x.AddressFamily == AddressFamily.InterNetwork)
            {
                // IPv4 compares the numeric address; for other families the property is not used.
                return x.Address == y.Address;
            }

            return x.Equals(y);
        }

        /// <summary>
        /// Compares two entities.
        /// </summary>
        public static bool Equals<T>(T x, T y)
        {
            return EqualityComparer<T>.Default.Equals(x, y);
        }

        /// <summary>
        /// Gets the hash code of an entity.
        /// </summary>
        public static int GetHashCode<T>(T obj)
        {
            return EqualityComparer<T>.Default.GetHashCode(obj);
        }
    }
}

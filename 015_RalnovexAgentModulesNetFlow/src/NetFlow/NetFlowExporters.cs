/*
 * Keeps a reference count per exporter IP address. Increment starts a new address at 1 or raises
 * its count. Decrement lowers the count and removes the address once it would reach zero. Count
 * and Contains therefore reflect only addresses with a positive count.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Ralnovex.Agent.Modules.NetFlow.NetFlow
{
    internal sealed class NetFlowExporters : INetFlowExporters
    {
        private readonly IDictionary<IPAddress, int> referenceCounts;
        public NetFlowExporters()
        {
            // 128 is only the initial capacity, and the dictionary grows as needed.
            referenceCounts = new Dictionary<IPAddress, int>(128);
        }

        public int Count => referenceCounts.Count;

        public void Clear()
        {
            referenceCounts.Clear();
        }

        public bool Contains(IPAddress key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            return referenceCounts.ContainsKey(key);
        }

        public int Increment(IPAddress exporterAddress)
        {
            if (exporterAddress == null)
            {
                throw new ArgumentNullException("exporterAddress");
            }

            // return the next count or 1 if this the first time it has been referenced
            if (!referenceCounts.TryGetValue(exporterAddress, out var count))
            {
                referenceCounts.Add(exporterAddress, 1);
                return 1;
            }

            count = count + 1;
            referenceCounts[exporterAddress] = count;
            return count;
        }

        public int Decrement(IPAddress exporterAddress)
        {
            if (exporterAddress == null)
            {
                throw new ArgumentNullException("exporterAddress");
            }


            if (!referenceCounts.TryGetValue(exporterAddress, out var count))
            {
                // Decrementing an unknown address returns 0 and adds nothing.
                return 0;
            }

            // For example, two Increments give 2. The first Decrement then returns 1, and the
            // second removes the address and returns 0.
            if (count == 1)
            {
                referenceCounts.Remove(exporterAddress);
                return 0;
            }

            count = count - 1;
            referenceCounts[exporterAddress] = count;
            return count;
        }
    }
}

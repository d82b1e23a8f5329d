/*
 * Checks its arguments, then builds a Collector over a new NetFlowClient, passing on the caller's
 * handlers, gateway and statistics. A null argument throws before any client is created.
 */
using TorteTro;

using System;
using System.Collections.Generic;

namespace Ralnovex.Agent.Modules.NetFlow
{
   internal sealed class CollectorFactory : ICollectorFactory
   {
      public ICollector Create(IEnumerable<IPacketHandler> handlers, IGateway gateway, Statistics statistics)
      {
         if (handlers == null)
         {
            throw new ArgumentNullException(nameof(handlers));
         }
         if (gateway == null)
         {
            throw new ArgumentNullException(nameof(gateway));
         }
         if (statistics == null)
         {
            throw new ArgumentNullException(nameof(statistics));
         }

         var client = new NetFlowClient();
         var collector = new Collector(client, statistics, handlers, gateway);

         return collector;
      }
   }
}

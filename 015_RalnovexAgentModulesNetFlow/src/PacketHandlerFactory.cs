/*
 * Builds the module's three packet handlers. The aggregation handler gets a conversation
 * aggregator and a top talker aggregator, and it and the conversation aggregator share the
 * caller's Statistics. The app discovery and seen flow handlers each take the gateway and a
 * date-time factory. Only CreateAggregationHandler checks its arguments for null.
 */
using Ralnovex.Agent.Modules.NetFlow.AppVis;
using Ralnovex.Agent.Modules.NetFlow.Information;
using Ralnovex.Common.Utils.Adapters;
using Ralnovex.Agent.Modules.NetFlow.Aggregation;
using System;
using Ralnovex.NetFlow.Contracts.AppVis;
using Ralnovex.NetFlow.Contracts.Data;
using Ralnovex.NetFlow.Contracts.Information;

namespace Ralnovex.Agent.Modules.NetFlow
{
   internal sealed class PacketHandlerFactory : IPacketHandlerFactory
   {
      public IPacketHandler<NetFlowWatchConfiguration> CreateAggregationHandler(Statistics statistics, IGateway gateway)
      {
         if (statistics == null)
         {
            throw new ArgumentNullException(nameof(statistics));
         }
         if (gateway == null)
         {
            throw new ArgumentNullException(nameof(gateway));
         }

         // The same statistics instance goes to both the aggregator and the handler, so their
         // counts land in one place.
         var conversationAggregator = new ConversationAggregator(statistics);

         var handler = new AggregationHandler(conversationAggregator, new TopTalkerAggregator(), gateway, statistics);
         return handler;
      }

      public IPacketHandler<AppVisConfiguration> CreateApplicationDiscoveryHandler(IGateway gateway,
         IDateTimeFactory dateTimeFactory)
      {
         return new AppVisHandler(gateway, dateTimeFactory);
      }

      public IPacketHandler<SeenFlowConfiguration> CreateSeenFlowsHandler(IGateway gateway,
         IDateTimeFactory dateTimeFactory)
      {
         return new SeenFlowHandler(gateway, dateTimeFactory);
      }
   }
}

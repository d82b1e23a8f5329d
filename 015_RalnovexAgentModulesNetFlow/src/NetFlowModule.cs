/*
 * Agent module that builds three packet handlers (aggregation, app discovery, seen flows) and a
 * collector that feeds them. It applies configuration messages to the matching handler and saves
 * and restores handler state. Initialize must run first: it creates a shared Statistics and
 * Gateway, loads saved state, then opens the collector. Wait closes the collector and then saves,
 * so no handler is running during the save.
 */
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.Modules.Messages;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.NetFlow.AppVis;
using Ralnovex.Agent.Modules.NetFlow.Information;
using Ralnovex.Common.Utils.Adapters;
using Ralnovex.NetFlow.Contracts.AppVis;
using Ralnovex.NetFlow.Contracts.Data;
using Ralnovex.NetFlow.Contracts.Information;

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace Ralnovex.Agent.Modules.NetFlow
{
   internal sealed class NetFlowModule : IAgentModule, IMessageHandler, IPersistable
   {
      private readonly ICollectorFactory collectorFactory;
      private readonly IPacketHandlerFactory packetHandlerFactory;

      private IPacketHandler<NetFlowWatchConfiguration> aggregationHandler;
      private IPacketHandler<AppVisConfiguration> appDiscoveryHandler;
      private IPacketHandler<SeenFlowConfiguration> seenFlowsHandler;
      private ICollector collector;
      /// <summary>
      /// Shared with the collector, which calls them in this list's order for each packet.
      /// </summary>
      private IList<IPacketHandler> handlers;
      private ModuleContext moduleContext;

      public NetFlowModule(ICollectorFactory collectorFactory, IPacketHandlerFactory packetHandlerFactory)
      {
         if (collectorFactory == null)
         {
            throw new ArgumentNullException(nameof(collectorFactory));
         }
         if (packetHandlerFactory == null)
         {
            throw new ArgumentNullException(nameof(packetHandlerFactory));
         }

         this.collectorFactory = collectorFactory;
         this.packetHandlerFactory = packetHandlerFactory;
      }

      /// <summary>
      /// Needs Initialize to have run, because it reads the module context and the handlers.
      /// </summary>
      public void Handle(IMessageEnvelope message, CancellationToken cancellationToken)
      {
         if (message == null)
         {
            throw new ArgumentNullException(nameof(message));
         }

         Version modelVersion = message.Header.Destination.ModuleName.Version;
         // Messages addressed to an older module version are dropped silently. Equal or newer
         // versions are processed.
         if (modelVersion < this.moduleContext.ModuleName.Version)
         {
            return;
         }

         if (message.Is<NetFlowWatchConfiguration>())
         {
            var config = MessageEnvelopeFactory.Default.ReadContentAs<NetFlowWatchConfiguration>(message);
            this.aggregationHandler.Configure(config);
         }
         else if (message.Is<AppVisConfiguration>())
         {
            var config = MessageEnvelopeFactory.Default.ReadContentAs<AppVisConfiguration>(message);
            this.appDiscoveryHandler.Configure(config);
         }
         else if (message.Is<SeenFlowConfiguration>())
         {
            var config = MessageEnvelopeFactory.Default.ReadContentAs<SeenFlowConfiguration>(message);
            this.seenFlowsHandler.Configure(config);
         }
         else
         {
            // Any content type other than the three configurations is treated as a protocol error.
            throw new ProtocolException($"Unknown message type: {message.Header.Destination}");
         }
      }

      public void Initialize(ModuleContext context)
      {
         if (context == null)
         {
            throw new ArgumentNullException(nameof(context));
         }

         this.moduleContext = context;

         var dateTimeFactory = new Ralnovex.Common.Utils.Adapters.DateTimeFactory();
         var gateway = new Gateway(context);

         // This one Statistics object is shared by the aggregation handler and the collector, so
         // both update the same counters.
         var statistics = new Statistics();
         this.aggregationHandler = this.packetHandlerFactory.CreateAggregationHandler(statistics, gateway);
         this.appDiscoveryHandler = this.packetHandlerFactory.CreateApplicationDiscoveryHandler(gateway, dateTimeFactory);
         this.seenFlowsHandler = this.packetHandlerFactory.CreateSeenFlowsHandler(gateway, dateTimeFactory);

         this.handlers = new List<IPacketHandler>
         {
            this.aggregationHandler,
            this.appDiscoveryHandler,
            this.seenFlowsHandler
         };

         // State is restored before the collector opens, so no packet reaches a handler that has
         // not loaded yet.
         this.Load();

         this.collector = this.collectorFactory.Create(this.handlers, gateway, statistics);
         this.collector.Open();
      }

      /// <summary>
      /// Does nothing before Initialize. Otherwise only handlers that implement IPersistable are
      /// loaded.
      /// </summary>
      public void Load()
      {
         if (this.handlers == null)
         {
            return;
         }

         foreach (IPersistable item in this.handlers.OfType<IPersistable>())
         {
            item.Load();
         }
      }

      public void Save()
      {
         if (this.handlers == null)
         {
            return;
         }

         foreach (IPersistable item in this.handlers.OfType<IPersistable>())
         {
            item.Save();
         }
      }

      public void Wait()
      {
         // The collector is closed first so handlers stop changing while their state is saved.
         this.collector.Close();
         this.Save();
      }
   }
}

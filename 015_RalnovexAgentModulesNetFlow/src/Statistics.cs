/*
 * Holds the counters for one reporting period plus the unknown exporter list. Reset clears every
 * counter in the list but not UnknownExporters, which the collector clears separately at the end
 * of each day. IncrementPacketCounter files each packet under its header's major version. Counters
 * are ICounter instances, so their values can be updated from the receive thread while the
 * schedule task reads them.
 */
using Ralnovex.Agent.Modules.NetFlow.Aggregation;
using TorteTro;

using System.Collections.Generic;

namespace Ralnovex.Agent.Modules.NetFlow
{
   public sealed class Statistics
   {
      /// <summary>
      /// The counters cleared by Reset; UnknownExporters is left out on purpose so it survives the
      /// ten-minute resets.
      /// </summary>
      private readonly List<ICounter> counters;

      public Statistics()
      {
         this.ActiveWatches = new Counter();
         this.KnownAggregationRecords = new Counter();
         this.SavedBytes = new Counter();
         this.TotalRecords = new Counter();
         this.UnknownExporters = new UnknownExporters();
         this.UnknownAggregationPackets = new Counter();
         this.UnknownAggregationRecords = new Counter();
         this.V5Packets = new Counter();
         this.V9Packets = new Counter();
         this.V10Packets = new Counter();
         this.VersionNotSupportedPackets = new Counter();
         this.Watches = new Counter();

         this.counters = new List<ICounter>
         {
            this.ActiveWatches,
            this.KnownAggregationRecords,
            this.SavedBytes,
            this.TotalRecords,
            this.UnknownAggregationPackets,
            this.UnknownAggregationRecords,
            this.V5Packets,
            this.V9Packets,
            this.V10Packets,
            this.VersionNotSupportedPackets,
            this.Watches
         };
      }

      public ICounter ActiveWatches { get; private set; }
      public ICounter KnownAggregationRecords { get; private set; }
      public ICounter SavedBytes { get; private set; }
      public ICounter TotalRecords { get; private set; }
      public ICounter UnknownAggregationPackets { get; private set; }
      public ICounter UnknownAggregationRecords { get; private set; }
      public UnknownExporters UnknownExporters { get; private set; }
      public ICounter V5Packets { get; private set; }
      public ICounter V9Packets { get; private set; }
      public ICounter V10Packets { get; private set; }
      public ICounter VersionNotSupportedPackets { get; private set; }
      public ICounter Watches { get; private set; }

      public void IncrementPacketCounter(Packet packet)
      {
         // Versions 5, 9 and 10 have their own counters. Any other major version that parsed
         // counts as not supported, the same counter the collector uses for packets with no
         // reader.
         switch (packet.Header.Version.Major)
         {
            case 5:
               this.V5Packets.Increment();
               break;
            case 9:
               this.V9Packets.Increment();
               break;
            case 10:
               this.V10Packets.Increment();
               break;
            default:
               this.VersionNotSupportedPackets.Increment();
               break;
         }
      }

      /// <summary>
      /// Sets every listed counter to zero, one at a time; a reader may see some counters already
      /// reset and others not.
      /// </summary>
      public void Reset()
      {
         foreach (ICounter counter in this.counters)
         {
            counter.Reset();
         }
      }
   }
}

/*
 * Receives raw NetFlow packets on a dedicated long-running task, parses them, drops repeated
 * sequence numbers and hands every new data packet to a set of packet handlers. A second task
 * wakes at each one-minute boundary and calls every handler's schedule hook. Every ten minutes it
 * also sends the collected statistics and unknown exporters through the gateway. Handler calls
 * from the receive loop, the template event and the schedule task all take one shared lock, so
 * handlers never run concurrently. Open starts both tasks. Close stops them and resets the state,
 * so Open may be called again.
 */
using Ralnovex.Agent.Modules.NetFlow.Aggregation;
using TorteTro;

using log4net;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.NetFlow
{
   public sealed class Collector : ICollector, IDisposable
   {
      /// <summary>
      /// Statistics and the client buffer size are reported when an interval's end minute is a
      /// multiple of this, e.g. 12:10 or 12:20.
      /// </summary>
      private const int diagnosticsIntervalMinutes = 10;
      private const int intervalMinutes = 1;
      /// <summary>
      /// Unknown exporters are sent in batches of at most this many per message.
      /// </summary>
      private const int maxRejectedFlowsPerMessage = 10000;
      /// <summary>
      /// Number of recent packet headers kept per flow source for duplicate detection.
      /// </summary>
      private const int sequenceWindowSize = 200;
      private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      private readonly INetFlowClient client;
      private readonly IGateway gateway;
      private readonly IEnumerable<IPacketHandler> packetHandlers;
      /// <summary>
      /// Serialises handler calls from the receive thread (packets and templates) and the schedule
      /// task.
      /// </summary>
      private readonly object packetHandlersLock;

      private readonly PacketReaderFactory packetReaderFactory;
      private readonly ParserCache parserCache;
      /// <summary>
      /// Only read and written from the receive loop, so it needs no lock.
      /// </summary>
      private readonly Dictionary<FlowSource, SequenceHandler> sequenceHandlers;
      private readonly Statistics statistics;
      /// <summary>
      /// Created by each Open, then disposed and cleared by Close.
      /// </summary>
      private CancellationTokenSource cts;
      private bool disposed;

      private Task receiveTask;
      private Task scheduleTask;

      public Collector(INetFlowClient client, Statistics statistics, IEnumerable<IPacketHandler> packetHandlers, IGateway gateway)
      {
         this.client = client ?? throw new ArgumentNullException(nameof(client));
         this.statistics = statistics ?? throw new ArgumentNullException(nameof(statistics));
         this.packetHandlers = packetHandlers ?? throw new ArgumentNullException(nameof(packetHandlers));
         this.gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));

         this.packetHandlersLock = new object();

         this.packetReaderFactory = new PacketReaderFactory();
         this.parserCache = new ParserCache();
         this.sequenceHandlers = new Dictionary<FlowSource, SequenceHandler>();

         // An empty set disables source filtering.
         this.SourceFilters = new HashSet<IPAddress>();
      }

      public HashSet<IPAddress> SourceFilters { get; }
      /// <summary>
      /// Both tasks are started before the client is opened. A second Open without a Close between
      /// them throws.
      /// </summary>
      public void Open()
      {
         if (this.receiveTask != null)
         {
            throw new InvalidOperationException("The collector has already been started.");
         }

         this.cts = new CancellationTokenSource();
         this.receiveTask = this.ReceiveAsync(this.cts.Token);
         this.scheduleTask = this.RunScheduleAsync(this.cts.Token);

         this.client.Open();
      }

      /// <summary>
      /// Does nothing if the collector is not running. The client is closed first so no more
      /// packets arrive, then the token is cancelled so both loops stop.
      /// </summary>
      public void Close()
      {
         if (this.receiveTask != null)
         {
            this.client.Close();
            this.cts.Cancel();

            try
            {
               Task.WaitAll(this.receiveTask, this.scheduleTask);
            }
            catch (AggregateException ae)
            {
               // Cancellation is the expected way for both tasks to end. Any other exception is
               // rethrown by Handle inside a new AggregateException.
               ae.Flatten()
                 .Handle(e => e is OperationCanceledException);
            }
            finally
            {
               // Runs even if the wait threw, so a later Open is not blocked by stale tasks.
               this.receiveTask = null;
               this.scheduleTask = null;

               this.cts.Dispose();
               this.cts = null;
            }
         }
      }

      /// <summary>
      /// Runs on a dedicated thread (LongRunning) because TakePacket blocks until a packet arrives
      /// or the token is cancelled.
      /// </summary>
      private Task ReceiveAsync(CancellationToken cancellationToken)
      {
         return Task.Factory.StartNew(
            () =>
            {
               while (!cancellationToken.IsCancellationRequested)
               {
                  try
                  {
                     RawPacket rawPacket = this.client.TakePacket(cancellationToken);

                     // ignore the packet if source filtering is enabled and doesn't pass
                     if (this.SourceFilters.Count > 0 && !this.SourceFilters.Contains(rawPacket.Source.Address))
                     {
                        continue;
                     }

                     // Returns null for unsupported versions and for packets that carry no data.
                     Packet packet = this.Parse(rawPacket);
                     if (packet == null)
                     {
                        // packet is invalid or doesn't have any data (template only data sets)
                        continue;
                     }

                     SequenceHandler sequenceHandler = this.GetSequenceHandler(packet);
                     // Only packets the sequence handler accepts reach the handlers, but every
                     // parsed packet is counted by version below.
                     if (sequenceHandler.Handle(packet))
                     {
                        lock (this.packetHandlersLock)
                        {
                           foreach (IPacketHandler packetHandler in this.packetHandlers)
                           {
                              packetHandler.Handle(packet);
                           }
                        }
                     }

                     this.statistics.IncrementPacketCounter(packet);
                  }
                  catch (TaskCanceledException)
                  {
                     // Rethrowing ends the loop with the task cancelled; any other error is logged
                     // and the loop goes on with the next packet.
                     throw;
                  }
                  catch (Exception e)
                  {
                     Collector.log.Error("Could not process NetFlow Packet.", e);
                  }
               }

               // Makes a loop that ended normally on cancellation finish as a cancelled task,
               // which Close expects.
               cancellationToken.ThrowIfCancellationRequested();

            },
            this.cts.Token,
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default);
      }

      /// <summary>
      /// Picks a reader by packet version, then uses the parser cached for the header's flow
      /// source, which keeps that source's templates.
      /// </summary>
      private Packet Parse(RawPacket rawPacket)
      {
         if (!this.packetReaderFactory.TryGetInstance(rawPacket, out IPacketReader reader))
         {
            this.statistics.VersionNotSupportedPackets.Increment();
            return null;
         }

         Header header = reader.ReadHeader();

         Parser parser = this.parserCache.GetInstance(header.Source, out bool created);
         // Subscribing only when the parser is new keeps each parser's event attached exactly
         // once.
         if (created)
         {
            parser.TemplateAdded += this.Parser_TemplateAdded;
         }

         return parser.Parse(header, reader);
      }

      /// <summary>
      /// Raised from Parse on the receive thread; the lock keeps template updates from overlapping
      /// the schedule task's handler calls.
      /// </summary>
      private void Parser_TemplateAdded(object source, TemplateAddedEventArgs e)
      {
         lock (this.packetHandlersLock)
         {
            foreach (IPacketHandler handler in this.packetHandlers)
            {
               handler.OnTemplate(e.Template);
            }
         }
      }

      /// <summary>
      /// Example: started at 12:03:20, the first interval runs 12:03:00 to 12:04:00, so the task
      /// waits 40 s. Each later pass waits for the next whole minute.
      /// </summary>
      private async Task RunScheduleAsync(CancellationToken cancellationToken)
      {
         Interval currentInterval = new Interval(TimeSpan.FromMinutes(intervalMinutes));

         while (!cancellationToken.IsCancellationRequested)
         {
            await currentInterval.WaitAsync(cancellationToken);

            lock (this.packetHandlersLock)
            {
               foreach (IPacketHandler handler in this.packetHandlers)
               {
                  handler.OnSchedule(currentInterval);
               }

               // The check runs inside the lock, so statistics are read and reset while no packet
               // is being handled.
               if (currentInterval.IsEndOfMinutes(diagnosticsIntervalMinutes))
               {
                  Collector.log.Info($"Client diagnostic information:{{ Buffer Size: {this.client.BufferSize} }}");
                  this.SendStatistics(currentInterval);
               }
            }

            currentInterval = currentInterval.Next();
         }


         cancellationToken.ThrowIfCancellationRequested();
      }
      /// <summary>
      /// Creates a handler the first time a flow source is seen, so each exporter has its own
      /// duplicate window.
      /// </summary>
      private SequenceHandler GetSequenceHandler(Packet packet)
      {
         if (!this.sequenceHandlers.TryGetValue(packet.Header.Source, out SequenceHandler sequenceHandler))
         {
            sequenceHandler = new SequenceHandler(sequenceWindowSize, this.statistics);
            this.sequenceHandlers.Add(packet.Header.Source, sequenceHandler);
         }

         return sequenceHandler;
      }

      /// <summary>
      /// Sends a snapshot of the counters, then the unknown exporters in batches, then resets the
      /// counters. ActiveWatches and Watches are narrowed to short.
      /// </summary>
      private void SendStatistics(Interval interval)
      {
         var allUnknownExporters = this.statistics.UnknownExporters.GetUnknownExporters()
                                                                   .Select(e => new Ralnovex.NetFlow.Contracts.Data.Exporter
                                                                   {
                                                                      Address = e.ExporterAddress,
                                                                      Interface = e.InterfaceIndex
                                                                   })
                                                                   .ToList();

         var statisticsMessage = new Ralnovex.NetFlow.Contracts.Data.Statistics
         {
            DateTimeUtc = interval.End,

            ActiveWatches = (short)this.statistics.ActiveWatches.Value,
            KnownAggregationRecords = this.statistics.KnownAggregationRecords.Value,
            SavedBytes = this.statistics.SavedBytes.Value,
            UnknownAggregationPackets = this.statistics.UnknownAggregationPackets.Value,
            UnknownAggregationRecords = this.statistics.UnknownAggregationRecords.Value,
            V5Packets = this.statistics.V5Packets.Value,
            V9Packets = this.statistics.V9Packets.Value,
            V10Packets = this.statistics.V10Packets.Value,
            VersionNotSupportedPackets = this.statistics.VersionNotSupportedPackets.Value,
            Watches = (short)this.statistics.Watches.Value
         };

         if (Collector.log.IsInfoEnabled)
         {
            Collector.log.DebugFormat("================================================");
            Collector.log.DebugFormat("Statistics");
            Collector.log.DebugFormat("------------------------------------------------");
            Collector.log.DebugFormat("  DateTimeUtc: {0}", statisticsMessage.DateTimeUtc);
            Collector.log.DebugFormat("  ActiveWatches: {0}", statisticsMessage.ActiveWatches);
            Collector.log.DebugFormat("  KnownAggregationRecords: {0}", statisticsMessage.KnownAggregationRecords);
            Collector.log.DebugFormat("  SavedBytes: {0}", statisticsMessage.SavedBytes);
            Collector.log.DebugFormat("  UnknownAggregationPackets: {0}", statisticsMessage.UnknownAggregationPackets);
            Collector.log.DebugFormat("  UnknownAggregationRecords: {0}", statisticsMessage.UnknownAggregationRecords);
            Collector.log.DebugFormat("  UnknownExporters: {0}", allUnknownExporters.Count);
            Collector.log.DebugFormat("  V5Packets: {0}", statisticsMessage.V5Packets);
            Collector.log.DebugFormat("  V9Packets: {0}", statisticsMessage.V9Packets);
            Collector.log.DebugFormat("  V10Packets: {0}", statisticsMessage.V10Packets);
            Collector.log.DebugFormat("  VersionNotSupportedPackets: {0}", statisticsMessage.VersionNotSupportedPackets);
            Collector.log.DebugFormat("  Watches: {0}", statisticsMessage.Watches);
            Collector.log.DebugFormat("================================================");
         }

         this.gateway.Send(statisticsMessage);

         // Example: 25,000 exporters give groups keyed 0, 1 and 2, holding 10,000, 10,000 and
         // 5,000 entries.
         IEnumerable<IGrouping<int, Ralnovex.NetFlow.Contracts.Data.Exporter>> data = Partition(allUnknownExporters, maxRejectedFlowsPerMessage);

         foreach (IGrouping<int, Ralnovex.NetFlow.Contracts.Data.Exporter> exporter in data)
         {
            var message = new Ralnovex.NetFlow.Contracts.Data.UnknownExportersCollection
            {
               DateTimeUtc = interval.End,
               Exporters = exporter.ToList()
            };

            this.gateway.Send(message);
         }

         // Reset clears the listed counters only; the unknown exporter list is kept.
         this.statistics.Reset();

         // carry the saved bytes over into the next statistics message.
         this.statistics.SavedBytes.Increment(statisticsMessage.SavedBytes);

         // Unknown exporters build up over the whole day and are cleared only after the interval
         // ending at midnight.
         if (interval.IsEndOfDay)
         {
            this.statistics.UnknownExporters.Reset();
         }
      }

      /// <summary>
      /// Groups items by index divided by size, keeping their order.
      /// </summary>
      private static IEnumerable<IGrouping<int, T>> Partition<T>(IEnumerable<T> items, int size)
      {
         return items.Select((i, index) => new { i, index })
                     .GroupBy(group => group.index / size, element => element.i);
      }

      void IDisposable.Dispose()
      {
         this.DisposeInternals(true);
      }
      /// <summary>
      /// Only the first dispose calls Close; later calls just set the flag again.
      /// </summary>
      private void DisposeInternals(bool disposing)
      {
         if (disposing)
         {
            if (!this.disposed)
            {
               this.Close();
            }

            this.disposed = true;
         }
      }
   }
}

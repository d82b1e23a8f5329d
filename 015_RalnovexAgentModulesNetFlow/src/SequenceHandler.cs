/*
 * Per-source filter that passes each data packet on once. It keeps the headers of the most recent
 * packets in arrival order plus a lookup by sequence number. A packet whose sequence is already in
 * the window is rejected as a duplicate. Template-only packets are rejected without entering the
 * window. When a header leaves the window, its record count is added to TotalRecords.
 */
using TorteTro;

using log4net;

using System;
using System.Collections.Generic;
using System.Reflection;

namespace Ralnovex.Agent.Modules.NetFlow
{
   internal sealed class SequenceHandler
   {
      private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      private readonly List<Header> headers;
      private readonly Dictionary<uint, Header> headersLookup;
      private readonly Statistics statistics;
      private readonly int windowSize;

      public SequenceHandler(int windowSize, Statistics statistics)
      {
         // int.MaxValue is rejected along with negatives; zero is allowed and keeps no history, so
         // no duplicate is ever caught.
         if (windowSize < 0 || windowSize == int.MaxValue)
         {
            throw new ArgumentOutOfRangeException(nameof(windowSize), windowSize, "'windowSize' must be >= 0 and < int.Max");
         }

         this.windowSize = windowSize;
         this.statistics = statistics;
         this.headers = new List<Header>();
         this.headersLookup = new Dictionary<uint, Header>();
      }

      public bool Handle(Packet packet)
      {
         if (packet == null)
         {
            throw new ArgumentNullException(nameof(packet));
         }

         bool handle;

         // The window is trimmed in finally so it stays within size even if the duplicate check
         // throws.
         try
         {
            if (SequenceHandler.IsTemplateOnlyPacket(packet.Header))
            {
               handle = false;
            }
            else
            {
               if (this.headersLookup.TryGetValue(packet.Header.Sequence, out Header _))
               {
                  SequenceHandler.log.DebugFormat(
                     "Duplicate packet from {0}[{1}] (Sequence number: {2})",
                     packet.Header.Source.EndPoint,
                     packet.Header.Source.Id,
                     packet.Header.Sequence);

                  handle = false;
               }
               else
               {
                  this.Add(packet.Header);
                  handle = true;
               }
            }
         }
         finally
         {
            this.Pop(this.windowSize);
         }

         return handle;
      }

      private void Add(Header header)
      {
         this.headersLookup.Add(header.Sequence, header);
         this.headers.Add(header);
      }

      private static bool IsTemplateOnlyPacket(Header header)
      {
         // A header whose next sequence equals its own counted no records.
         return header.Sequence == header.NextSequence;
      }

      /// <summary>
      /// Evicts oldest first. Example: with size 200, the 201st accepted packet pushes out the
      /// first one.
      /// </summary>
      private void Pop(int maxWindowSize)
      {
         while (this.headers.Count > maxWindowSize)
         {
            Header header = this.headers[0];
            this.Remove(header);

            // Unsigned difference of the two sequence numbers. Example: 1000 to 1030 adds 30
            // records.
            uint numberOfRecords = header.NextSequence - header.Sequence;
            this.statistics.TotalRecords.Increment(numberOfRecords);
         }
      }

      private void Remove(Header header)
      {
         this.headersLookup.Remove(header.Sequence);
         this.headers.Remove(header);
      }
   }
}

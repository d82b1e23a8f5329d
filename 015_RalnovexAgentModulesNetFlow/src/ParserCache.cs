/*
 * Holds one Parser per flow source, created on first request. The created flag tells the caller
 * when to hook up the new parser's events. There is no locking; the collector calls it only from
 * its receive loop.
 */
using TorteTro;

using System;
using System.Collections.Generic;

namespace Ralnovex.Agent.Modules.NetFlow
{
   internal sealed class ParserCache
   {
      private readonly Dictionary<FlowSource, Parser> parsers;
      public ParserCache()
      {
         this.parsers = new Dictionary<FlowSource, Parser>();
      }

      public int Count => this.parsers.Count;

      public Parser GetInstance(FlowSource source, out bool created)
      {
         if (source == null)
         {
            throw new ArgumentNullException(nameof(source));
         }

         created = false;
         if (!this.parsers.TryGetValue(source, out Parser parser))
         {
            parser = new Parser();
            this.parsers.Add(source, parser);
            // Set only on the call that added the parser, so later calls for the same source
            // return false.
            created = true;
         }

         return parser;
      }
   }
}

/*
 * Collects exporter keys so each one is handed out at most once per period, with every operation
 * under one lock. periodHistory remembers every key added since the last Reset, while history
 * holds only the keys not yet returned by GetUnknownExporters.
 */
using Ralnovex.Common.Utils;
using Ralnovex.Agent.Modules.NetFlow.Aggregation;
using System.Collections.Generic;
using System.Linq;

namespace Ralnovex.Agent.Modules.NetFlow
{
    public sealed class UnknownExporters
    {
        private readonly HashSet<ExporterKey> periodHistory;
        private readonly HashSet<ExporterKey> history;
        private readonly object historyLock;
        public UnknownExporters()
        {
            historyLock = new object();
            periodHistory = new HashSet<ExporterKey>();
            history = new HashSet<ExporterKey>();
        }
        public void Add(ExporterKey exporter)
        {
            lock (historyLock)
            {
                // HashSet.Add returns false for a key already seen this period, so a key already
                // handed out is not queued again until Reset.
                if (periodHistory.Add(exporter))
                {
                    history.Add(exporter);
                }
            }
        }
        public List<ExporterKey> GetUnknownExporters()
        {
            lock (historyLock)
            {
                var exporters = history.ToList();
                history.Clear();
                return exporters;
            }
        }
        public void Reset()
        {
            lock (historyLock)
            {
                history.Clear();
                periodHistory.Clear();
                // Releases the capacity left over from a large period after the set is emptied.
                periodHistory.TrimExcess();
            }
        }
    }
}

/*
 * Holds the conversation table for one watch on one exporter interface. Add builds a
 * ConversationKey from a record summary, creates a ConversationSlim the first time a key appears,
 * and then passes the summary to it. Reset with the Hour period discards the whole table, while
 * any other period resets each conversation's counters for that period. ExporterAddress and
 * InterfaceIndex can be changed so that ConversationAggregator can move a watch without losing its
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Reflection;
using Ralnovex.Agent.Modules.NetFlow.NetFlow;
using log4net;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
    public sealed class Conversations
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IPAddress exporterAddress;

        private Dictionary<ConversationKey, ConversationSlim> items;

        public Conversations(IPAddress exporterAddress, uint interfaceIndex, int watchId)
            : this(exporterAddress, interfaceIndex, watchId, new Dictionary<ConversationKey, ConversationSlim>())
        {
        }

        public Conversations(IPAddress exporterAddress, uint interfaceIndex, int watchId, Dictionary<ConversationKey, ConversationSlim> conversations)
        {
            InterfaceIndex = interfaceIndex;
            WatchId = watchId;
            this.exporterAddress = exporterAddress ?? throw new ArgumentNullException(nameof(exporterAddress));
            items = conversations ?? throw new ArgumentNullException(nameof(conversations));
        }

        public IReadOnlyDictionary<ConversationKey, ConversationSlim> Items => items;

        public int Count => items.Count;

        public IPAddress ExporterAddress
        {
            get => exporterAddress;
            set => exporterAddress = value ?? throw new ArgumentNullException(nameof(value));
        }

        public uint InterfaceIndex { get; set; }

        public bool IsHighResolutionFlowEnabled { get; set; }

        public int WatchId { get; }

        public void Add(DataRecordSummary summary)
        {
            if (summary == null)
            {
                throw new ArgumentNullException(nameof(summary));
            }

            try
            {
                var key = new ConversationKey(summary.ServerEndpoint.Address, summary.ClientEndpoint.Address,
                    (ushort)summary.ServerEndpoint.Port, summary.Protocol);
                // Server location is worked out relative to this table's interface index. It is
                // used only when a conversation is first created, so an existing conversation
                // keeps the location from its first record.
                var serverLocation = summary.GetServerLocation(InterfaceIndex);
                if (!items.TryGetValue(key, out var conversation))
                {
                    conversation = new ConversationSlim(key, serverLocation);
                    items.Add(key, conversation);
                }
                conversation.Add(summary);
            }
            catch (Exception ex)
            {
                var message =
                    $"Count not add or update conversation:\nNetflowRecord={summary}\nConversations={(items == null ? "(null)" : items.Count.ToString(CultureInfo.InvariantCulture))}";

                log.Error(message, ex);
                // After logging, the exception is rethrown, and ConversationAggregator.Aggregate
                // catches it, ending the processing of that packet.
                throw;
            }
        }

        public void Reset(FlowPeriod period)
        {
            if (period == FlowPeriod.Hour)
            {
                // The hour reset drops every conversation and starts a new dictionary.
                items?.Clear();
                items = new Dictionary<ConversationKey, ConversationSlim>();
                return;
            }

            // Other periods keep the keys and only reset each conversation's counters for that
            // period.
            foreach (var conversation in items.Values)
            {
                conversation.Reset(period);
            }
        }
    }
}

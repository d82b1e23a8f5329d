/*
 * Contract for a component that takes packets through Aggregate and is set up by Configure. It
 * keeps conversations keyed by watch id and by exporter. ResetMinutes, ResetHour and ResetDay each
 * take a date and line up with the Minutes, Hour and Today properties.
 */
using Ralnovex.NetFlow.Contracts.Data;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
    #region using

    using System;
    using System.Collections.Generic;

    using Netflow;
    using TorteTro;

    #endregion

    public interface IConversationAggregator
    {
        DateTime Today { get; }

        DateTime Hour { get; }

        DateTime Minutes { get; }

        IReadOnlyDictionary<int, Conversations> ConversationsByWatchId { get; }

        IReadOnlyDictionary<ExporterKey, Conversations> ExporterInterfaceConversations { get; }

        IEnumerable<int> WatchIdentifiers { get; }

        void Aggregate(Packet packet);

        void Configure(NetFlowWatchConfiguration configuration);

        void ResetHour(DateTime date);

        void ResetDay(DateTime date);

        void ResetMinutes(DateTime date);

        long ConversationCount { get; }
    }
}

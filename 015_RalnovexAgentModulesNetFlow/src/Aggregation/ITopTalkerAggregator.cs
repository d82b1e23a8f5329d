/*
 * Contract for ranking one watch's conversations over a flow period into top talkers. It limits
 * the number of talkers and the conversations kept per talker; both limits default to 20.
 */
using Ralnovex.NetFlow.Contracts.Data;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
    #region using

    using System;
    using System.Collections.Generic;

    #endregion

    public interface ITopTalkerAggregator
    {
        TopTalkers FindTopTalkers(
            IEnumerable<ConversationSlim> conversations,
            int watchId,
            DateTime startTime,
            NetFlow.FlowPeriod period,
            int maxTalkers = 20,
            int maxConversations = 20);
    }
}

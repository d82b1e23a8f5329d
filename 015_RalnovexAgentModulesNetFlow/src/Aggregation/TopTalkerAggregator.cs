/*
 * Ranks one watch's conversations for a flow period into four top-talker lists: port and protocol
 * pairs by inbound bytes and by outbound bytes, outside addresses by inbound bytes, and inside
 * addresses by outbound bytes. FindTopTalkers checks the limits, drops conversations with no
 * traffic in the period and gives the same list to each builder. Each builder groups the
 * conversations, orders the groups by descending byte sum, keeps the first maxTalkers groups and
 * appends one Others entry holding the bytes of the remaining groups.
 */
using Ralnovex.Agent.Modules.NetFlow.NetFlow;
using Ralnovex.NetFlow.Contracts.Data;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    #endregion

    /// <summary>
    /// Holds no state: apart from the interface method, every member is a static helper, so one
    /// instance can serve any number of calls.
    /// </summary>
    public sealed class TopTalkerAggregator : ITopTalkerAggregator
    {
        public TopTalkers FindTopTalkers(
            IEnumerable<ConversationSlim> conversations,
            int watchId,
            DateTime startTime,
            NetFlow.FlowPeriod period,
            int maxTalkers = 20,
            int maxConversations = 20)
        {
            // Zero is allowed and gives talkers with empty conversation lists instead of an error.
            if (maxConversations < 0)
            {
                throw new ArgumentOutOfRangeException("maxConversations");
            }

            // At least one talker must be kept, so each list has a real entry whenever any
            // conversation passes the filter.
            if (maxTalkers < 1)
            {
                throw new ArgumentOutOfRangeException("maxTalkers");
            }

            // Keeps conversations with bytes in either direction for the period. ToList lets the
            // four builders below read one materialized list instead of each re-running the filter
            // over the source.
            conversations = conversations.Where(c => c.BytesFromServer(period) > 0 || c.BytesToServer(period) > 0).ToList();

            return new TopTalkers
            {
                WatchId = watchId,
                TopPortTalkersIn =
                    GetTopPortTalkers(
                        conversations,
                        conversation => conversation.BytesInbound(period),
                        watchId,
                        startTime,
                        period,
                        maxConversations,
                        maxTalkers),
                TopPortTalkersOut =
                    GetTopPortTalkers(
                        conversations,
                        conversation => conversation.BytesOutbound(period),
                        watchId,
                        startTime,
                        period,
                        maxConversations,
                        maxTalkers),
                TopAddressTalkersIn = GetTopAddressTalkersInbound(conversations, watchId, startTime, period, maxConversations, maxTalkers),
                TopAddressTalkersOut =
                    GetTopAddressTalkersOutbound(conversations, watchId, startTime, period, maxConversations, maxTalkers)
            };
        }

        /// <summary>
        /// Builds port talkers for the direction chosen by sortBySumOf. A group whose selected
        /// direction sums to zero is still listed, but it sorts after the groups that have traffic.
        /// </summary>
        private static List<PortTalker> GetTopPortTalkers(
            IEnumerable<ConversationSlim> conversations,
            Func<ConversationSlim, decimal> sortBySumOf,
            int reportId,
            DateTime startTime,
            NetFlow.FlowPeriod period,
            int conversationsPerTalker,
            int topTalkers)
        {
            // The period's TimeSpan is stored on every talker as the report length.
            var duration = period.ToTimeSpan();

            IList<PortTalker> unorderedPortTalkers = new List<PortTalker>();

            // Grouping the conversations by server port
            var sortedGroups = conversations.GroupBy(conversation => new { conversation.Key.ServerPort, conversation.Key.Protocol })
                .OrderByDescending(group => group.Sum(sortBySumOf));

            // OrderByDescending is stable, so groups with equal sums keep the order in which
            // GroupBy first met their keys.
            foreach (var conversationsByPort in sortedGroups)
            {
                // Conversations inside a talker are ranked by the same byte selector, cut to
                // conversationsPerTalker and converted to DTOs for the period.
                var portTalker = new PortTalker
                                     {
                                         ServerPort = conversationsByPort.Key.ServerPort,
                                         Protocol = conversationsByPort.Key.Protocol,
                                         TotalBytes = (long)conversationsByPort.Sum(sortBySumOf),
                                         WatchId = reportId,
                                         ReportPeriod = duration,
                                         IsOthers = false,
                                         CreationTime = startTime,
                                         Conversations =
                                             conversationsPerTalker > 0
                                                 ? conversationsByPort.OrderByDescending(sortBySumOf).Take(conversationsPerTalker).Select(i => i.ToDto(period)).ToList()
                                                 : new List<Ralnovex.NetFlow.Contracts.Data.Conversation>()
                                     };

                unorderedPortTalkers.Add(portTalker);
            }

            // unorderedPortTalkers is already in descending order because it was filled from
            // sortedGroups, so Take keeps the largest topTalkers entries.
            var topPortTalkers = unorderedPortTalkers.Take(topTalkers).ToList();

            // Summing in decimal prevents overflow while adding. The cast back to long throws
            // OverflowException if the total is beyond long range.
            var totalBytes = (long)unorderedPortTalkers.Sum(t => (decimal)t.TotalBytes);
            var topTotalBytes = (long)topPortTalkers.Sum(t => (decimal)t.TotalBytes);

            // Example: totals of 500, 300, 100 and 50 with topTalkers 2 give a total of 950, a top
            // total of 800 and an Others entry of 150.
            var othersPortTalkerBytes = totalBytes - topTotalBytes;

            var portTalkersAndOtherTalker = new List<PortTalker>(topPortTalkers);

            // Adding the "Others" virtual port talker if needed
            if (othersPortTalkerBytes > 0)
            {
                // The Others entry has port 0, Protocol left at its default and no conversations;
                // only IsOthers marks it as the remainder.
                var othersPortTalker = new PortTalker
                                           {
                                               ServerPort = 0,
                                               TotalBytes = othersPortTalkerBytes,
                                               WatchId = reportId,
                                               ReportPeriod = duration,
                                               IsOthers = true,
                                               CreationTime = startTime,
                                               Conversations = new List<Ralnovex.NetFlow.Contracts.Data.Conversation>(),
                                           };

                portTalkersAndOtherTalker.Add(othersPortTalker);
            }

            return portTalkersAndOtherTalker;
        }

        /// <summary>
        /// Ranks outside addresses by inbound bytes. The Others step is shared with the outbound
        /// variant through GetTopTalkersWithOthers.
        /// </summary>
        private static List<AddressTalker> GetTopAddressTalkersInbound(
            IEnumerable<ConversationSlim> conversations,
            int reportId,
            DateTime startTime,
            NetFlow.FlowPeriod period,
            int conversationsPerTalker,
            int topTalkers)
        {
            var addressTalkers = new List<AddressTalker>();
            var duration = period.ToTimeSpan();

            // Grouping the conversations by address
            var sortedGroups = conversations.GroupBy(conversation => conversation.OutsideAddress)
                .OrderByDescending(grp => grp.Sum(c => (decimal)c.BytesInbound(period)));

            foreach (var conversationsByAddress in sortedGroups)
            {
                // TotalBytes repeats the sum used for ordering, so each talker reports the value
                // it was ranked by.
                addressTalkers.Add(
                    new AddressTalker
                        {
                            IPAddress = conversationsByAddress.Key.ToIPAddress(),
                            TotalBytes = (long)conversationsByAddress.Sum(c => (decimal)c.BytesInbound(period)),
                            WatchId = reportId,
                            WatchPeriod = duration,
                            IsOthers = false,
                            CreationTime = startTime,
                            Conversations =
                                conversationsPerTalker > 0
                                    ? conversationsByAddress.OrderByDescending(c => c.BytesInbound(period)).Take(conversationsPerTalker).Select(c => c.ToDto(period)).ToList()
                                    : new List<Ralnovex.NetFlow.Contracts.Data.Conversation>()
                        });
            }

            // Talkers are passed in descending order, which GetTopTalkersWithOthers depends on.
            var topTalkersWithOthers = GetTopTalkersWithOthers(reportId, startTime, addressTalkers, duration, topTalkers);

            return topTalkersWithOthers;
        }

        /// <summary>
        /// Same steps as the inbound builder, but keyed on InsideAddress and ranked by outbound
        /// bytes.
        /// </summary>
        private static List<AddressTalker> GetTopAddressTalkersOutbound(
            IEnumerable<ConversationSlim> conversations,
            int reportId,
            DateTime startTime,
            NetFlow.FlowPeriod period,
            int conversationsPerTalker,
            int topTalkers)
        {
            var addressTalkers = new List<AddressTalker>();
            var duration = period.ToTimeSpan();

            var sortedGroups = conversations.GroupBy(cnv => cnv.InsideAddress)
                .OrderByDescending(grp => grp.Sum(c => (decimal)c.BytesOutbound(period)));

            foreach (var conversationsByAddress in sortedGroups)
            {
                addressTalkers.Add(
                    new AddressTalker
                        {
                            IPAddress = conversationsByAddress.Key.ToIPAddress(),
                            TotalBytes = (long)conversationsByAddress.Sum(c => (decimal)c.BytesOutbound(period)),
                            WatchId = reportId,
                            WatchPeriod = duration,
                            IsOthers = false,
                            CreationTime = startTime,
                            Conversations =
                                conversationsPerTalker > 0
                                    ? conversationsByAddress.OrderByDescending(c => c.BytesOutbound(period)).Take(conversationsPerTalker).Select(c => c.ToDto(period)).ToList()
                                    : new List<Ralnovex.NetFlow.Contracts.Data.Conversation>()
                        });
            }

            var topTalkersWithOthers = GetTopTalkersWithOthers(reportId, startTime, addressTalkers, duration, topTalkers);

            return topTalkersWithOthers;
        }

        /// <summary>
        /// Expects allAddressTalkers to be sorted by descending TotalBytes, as both callers supply
        /// it; otherwise the kept entries would not be the largest.
        /// </summary>
        private static List<AddressTalker> GetTopTalkersWithOthers(
            int reportId,
            DateTime startTime,
            IList<AddressTalker> allAddressTalkers,
            TimeSpan duration,
            int topTalkers)
        {
            var topAddressTalkers = allAddressTalkers.Take(topTalkers).ToList();

            // These long sums use Enumerable.Sum, which checks for overflow and throws instead of
            // wrapping.
            var allTotalBytes = allAddressTalkers.Sum(t => t.TotalBytes);
            // This remainder serves both the inbound and the outbound lists. With three talkers
            // and topTalkers 5 it is zero, so no Others entry is added.
            var othersTotalBytesFromAllInboundByAddress = allTotalBytes - topAddressTalkers.Sum(t => t.TotalBytes);

            var addressTalkersAndOtherTalker = new List<AddressTalker>(topAddressTalkers);

            // Adding the "Others" virtual address talker if needed
            if (othersTotalBytesFromAllInboundByAddress > 0)
            {
                var othersAddressTalkerInbound = new AddressTalker()
                                                 {
                                                     IPAddress = new IPAddress(0),
                                                     TotalBytes = othersTotalBytesFromAllInboundByAddress,
                                                     WatchId = reportId,
                                                     WatchPeriod = duration,
                                                     IsOthers = true,
                                                     CreationTime = startTime,
                                                     Conversations = new List<Ralnovex.NetFlow.Contracts.Data.Conversation>()
                                                 };

                addressTalkersAndOtherTalker.Add(othersAddressTalkerInbound);
            }

            return addressTalkersAndOtherTalker;
        }
    }
}

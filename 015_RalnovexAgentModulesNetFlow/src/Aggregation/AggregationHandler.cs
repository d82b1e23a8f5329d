/*
 * Collects NetFlow packets into per-watch conversation tables and, on scheduled ticks, rolls those
 * tables up into top-talker reports that it sends to the gateway in batches. Handle passes each
 * packet to the conversation aggregator. Configure only stores the watch configuration; the next
 * OnSchedule hands it to the aggregator and clears it. OnSchedule also logs the conversation
 * count, updates the active-watch statistic and requests fresh configuration every five minutes.
 * Every ten minutes it rolls up and resets the minute data, and every hour it does the same for
 * the hour data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Agent.Modules.NetFlow.NetFlow;
using Ralnovex.NetFlow.Contracts.Data;
using TorteTro;
using log4net;
using TopTalkers = Ralnovex.NetFlow.Contracts.Data.TopTalkers;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
	public sealed class AggregationHandler : IPacketHandler<NetFlowWatchConfiguration>
	{
		private static readonly ILog log = LogManager.GetLogger(nameof(AggregationHandler));

		/// <summary>
		/// This initial value is always overwritten in the constructor by the configured batch
		/// size.
		/// </summary>
		private readonly int batchSize = 50;
		private readonly IConversationAggregator conversationAggregator;
		private readonly IGateway gateway;
		private readonly Statistics statistics;
		private readonly ITopTalkerAggregator topTalkerAggregator;
		private NetFlowWatchConfiguration watchConfiguration;
		private const int defaultBatchSize = 50;
		private const int minimumBatchSize = 1;

		public AggregationHandler(IConversationAggregator conversationAggregator,
			ITopTalkerAggregator topTalkerAggregator, IGateway gateway,
			Statistics statistics)
		{
			this.conversationAggregator = conversationAggregator ??
				throw new ArgumentNullException(nameof(conversationAggregator));
			this.topTalkerAggregator = topTalkerAggregator ?? throw new ArgumentNullException(nameof(topTalkerAggregator));
			this.gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
			this.statistics = statistics ?? throw new ArgumentNullException(nameof(statistics));

			batchSize = Properties.Settings.Default.TopTalkersBatchSize;
			// Any setting below 1 falls back to 50, so a setting of 0 gives 50. This keeps the
			// divisor in SendTopTalkers positive.
			batchSize = batchSize >= minimumBatchSize ? batchSize : defaultBatchSize;
			this.statistics.SavedBytes.Reset();
		}

		#region IPacketHandler<NetFlowWatchConfiguration> Members

		public void Configure(NetFlowWatchConfiguration configuration)
		{
			// The configuration is not applied here; OnSchedule passes it to the aggregator on its
			// next tick.
			watchConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		}

		public void Handle(Packet packet)
		{
			if (packet == null)
			{
				throw new ArgumentNullException(nameof(packet));
			}

			conversationAggregator.Aggregate(packet);
		}

		public void OnSchedule(Interval interval)
		{
			if (interval == null)
			{
				throw new ArgumentNullException(nameof(interval));
			}

			if (watchConfiguration != null)
			{
				conversationAggregator.Configure(watchConfiguration);
				watchConfiguration = null;
			}

			if (interval.IsEndOfMinutes(5))
			{
				log.InfoFormat("Total conversations in aggregation: {0}", conversationAggregator.ConversationCount);
				// Only watches that currently hold at least one conversation are counted as
				// active.
				statistics.ActiveWatches.Value =
					conversationAggregator.ConversationsByWatchId.Count(x => x.Value.Items.Count > 0);
			}

			if (interval.IsEndOfMinutes(5))
			{
				RequestConfiguration();
			}

			if (interval.IsEndOfMinutes(10))
			{
				AggregateMinutes(interval);
			}
			if (interval.IsEndOfHour)
			{
				AggregateHour(interval);
			}
		}

		public void OnTemplate(TorteTro.Template template)
		{
			// Templates that carry every field the aggregator needs are tagged as aggregation
			// templates.
			if (ConversationAggregator.IsAggregationTemplate(template))
			{
				template.Tags.Add(HandlerTag.Aggregation);
			}
		}

		#endregion

		/// <summary>
		/// The rollup window runs back one period from the interval end; for example, an Hour
		/// period ending at 10:00 covers 09:00 to 10:00. Each watch with conversations yields one
		/// top-talker set, and a result that is null or empty is skipped. All collected sets are
		/// sent together, and nothing is sent when none were collected.
		/// </summary>
		private void Aggregate(Interval interval, FlowPeriod period, int maxConversations = 20)
		{
			// NOTE: Does not clone the time interval!
			var collectedTopTalkers = new List<TopTalkers>();
			var span = period.ToTimeSpan();
			var start = interval.End.Subtract(span);

			var description = $"{period} interval {start:u} -> {interval.End:u}";
			log.InfoFormat("Rolling up top talkers for {0}.", description);

			// Foreach (interface/watch) in conversations
			foreach (var exporterInterfaceConversation in conversationAggregator.ExporterInterfaceConversations.Values)
			{
				// A watch is skipped only for the Minutes period when it has high-resolution flow
				// disabled; the Hour period rolls up every watch.
				if (!(period == FlowPeriod.Minutes &&
				      !exporterInterfaceConversation.IsHighResolutionFlowEnabled))
				{
					log.InfoFormat("  Rolling up WatchId={0}", exporterInterfaceConversation.WatchId);
					var conversations = exporterInterfaceConversation.Items.Values.ToList();
					if (conversations.Count == 0)
					{
						log.InfoFormat("  No conversations for watch {0} for the interval {1} at {2}.",
							exporterInterfaceConversation.WatchId, span, start);
						continue;
					}

					var tt = topTalkerAggregator.FindTopTalkers(conversations, exporterInterfaceConversation.WatchId, start,
						period, maxConversations: maxConversations);
					if (tt == null)
					{
						log.InfoFormat("  No top talkers for watch {0} for the interval {1} at {2}.",
							exporterInterfaceConversation.WatchId, span, start);
						continue;
					}

					if (tt.IsEmpty)
					{
						log.InfoFormat("  Top talkers had zero count for watch {0} for the interval {1} at {2}.",
							exporterInterfaceConversation.WatchId, span, start);
						continue;
					}

					collectedTopTalkers.Add(tt);

					if (log.IsInfoEnabled)
					{
						log.InfoFormat("  Rolled up top talkers: PortIn={0} PortOut={1} HostIn={2} HostOut={3}",
							tt.TopPortTalkersIn?.Count ?? 0,
							tt.TopPortTalkersOut?.Count ?? 0,
							tt.TopAddressTalkersIn?.Count ?? 0,
							tt.TopAddressTalkersOut?.Count ?? 0);
					}

					log.DebugFormat("  Top talkers:\n\n{0}", tt);
				}
			}

			// Gather
			if (collectedTopTalkers.Count > 0)
			{
				var topTalker = new TopTalkersCollection
				{
					TopTalkers = collectedTopTalkers
				};
				SendTopTalkers(topTalker);
			}

			log.InfoFormat("Rolled up top talkers for {0}.", description);
		}

		private void AggregateHour(Interval interval)
		{
			Aggregate(interval, FlowPeriod.Hour);
			// The reset runs after Aggregate because resetting the hour replaces the conversation
			// tables that Aggregate reads; in the other order the hour report would be empty.
			conversationAggregator.ResetHour(interval.End);
			// A full collection is forced after the hour's conversation dictionaries have been
			// replaced.
			GC.Collect();
		}

		private void AggregateMinutes(Interval interval)
		{
			Aggregate(interval, FlowPeriod.Minutes);
			// The minute rollup is read before ResetMinutes clears the minute counters.
			conversationAggregator.ResetMinutes(interval.End);
		}

		private void RequestConfiguration()
		{
			gateway.Send("RequestNetFlowWatchConfiguration", TimeSpan.FromMinutes(5.0));
		}

		private void SendTopTalkers(TopTalkersCollection topTalkers)
		{
			// Items are grouped by index divided by batchSize. For example, 120 sets with a batch
			// size of 50 fall into groups 0, 1 and 2 of 50, 50 and 20 sets, and each group is sent
			// as its own message.
			var batches = topTalkers.TopTalkers.Select((item, index) => new {item, index})
				.GroupBy(i => i.index / batchSize, i => i.item)
				.Select(g => g.ToList());
			foreach (var batch in batches)
			{
				gateway.Send(new TopTalkersCollection
				{
					TopTalkers = batch
				});
			}

			log.Info("Sent top talkers to Gateway.");
		}
	}
}

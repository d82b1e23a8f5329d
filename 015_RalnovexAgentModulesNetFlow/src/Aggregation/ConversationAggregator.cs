/*
 * Keeps a set of conversation tables, one for each configured watch, and feeds flow records into
 * them. Each Conversations object is indexed twice: by exporter address plus interface index, and
 * by watch ID. Configure adds new watches or moves existing ones to a new exporter interface
 * without discarding their data. Aggregate sends each record of a qualifying data flow set to the
 * tables for both its ingress and its egress interface. The reset methods clear a period's data
 * and record when that happened. A reference count of exporter addresses, kept in
 * netFlowExporters, decides which packet sources are accepted at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ralnovex.Agent.Modules.NetFlow.NetFlow;
using Ralnovex.Common.Utils;
using TorteTro;
using log4net;
using NetFlowWatch = Ralnovex.NetFlow.Contracts.Data.NetFlowWatch;
using NetFlowWatchConfiguration = Ralnovex.NetFlow.Contracts.Data.NetFlowWatchConfiguration;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
   public sealed class ConversationAggregator : IConversationAggregator
   {
	  private static readonly ILog log = LogManager.GetLogger(nameof(ConversationAggregator));
	  /// <summary>
	  /// Its values are the same objects as in conversationsByWatchId, and the two maps must be
	  /// kept in step.
	  /// </summary>
	  private readonly Dictionary<ExporterKey, Conversations> conversationsByExporter;
	  private readonly Dictionary<int, Conversations> conversationsByWatchId;
	  private readonly Statistics statistics;
	  private readonly INetFlowExporters netFlowExporters;

	  public ConversationAggregator(Statistics statistics)
		 : this(new NetFlowExporters(), statistics)
	  {
	  }

	  internal ConversationAggregator(INetFlowExporters exporters, Statistics statistics)
	  {
		 if (exporters == null)
		 {
			throw new ArgumentNullException(nameof(exporters));
		 }

		 if (statistics == null)
		 {
			throw new ArgumentNullException(nameof(statistics));
		 }

		 netFlowExporters = exporters;
		 this.statistics = statistics;
		 // MaxValue marks that no reset has happened yet.
		 Today = Hour = Minutes = DateTime.MaxValue;

		 conversationsByExporter = new Dictionary<ExporterKey, Conversations>();
		 conversationsByWatchId = new Dictionary<int, Conversations>();
	  }

	  public IReadOnlyDictionary<int, Conversations> ConversationsByWatchId => conversationsByWatchId;

	  public IReadOnlyDictionary<ExporterKey, Conversations> ExporterInterfaceConversations =>
		 conversationsByExporter;

	  public DateTime Hour { get; private set; }
	  public DateTime Minutes { get; private set; }
	  public DateTime Today { get; private set; }
	  public IEnumerable<int> WatchIdentifiers => conversationsByWatchId.Keys;

	  /// <summary>
	  /// Counts conversations through the exporter map, so only watches that were registered
	  /// successfully contribute to the total.
	  /// </summary>
	  public long ConversationCount => conversationsByExporter.Sum(k => k.Value.Count);

	  public void Configure(NetFlowWatchConfiguration configuration)
	  {
		 if (configuration == null)
		 {
			throw new ArgumentNullException(nameof(configuration));
		 }

		 //
		 // NOTE: When watch configuration changes, we need to 
		 //        1. Retain the already aggregated conversations for each watch
		 //        2. Just set watch to begin capturing again, but to a new source.
		 if (configuration.NetFlowWatches != null)
		 {
			var nullWatches = 0;
			// Watches are processed in ascending ID order, and null entries sort first as -1 and
			// are counted. When two new watches name the same exporter interface, the lower ID is
			// added first and AddWatch rejects the other.
			foreach (var watch in configuration.NetFlowWatches.OrderBy(watch => watch?.WatchId ?? -1))
			{
			   if (watch == null)
			   {
				  ++nullWatches;
				  continue;
			   }

			   AddOrUpdateWatch(watch);
			}

			if (nullWatches > 0)
			{
			   log.ErrorFormat("NetFlow configuration contained {0} null watches.", nullWatches);
			}
		 }
	  }

	  private void AddOrUpdateWatch(NetFlowWatch watch)
	  {
		 // Invariants.
		 // 1) Watch ID is unique and must be unique.
		 // 2) Exporter address plus interface index is unique and must be unique.

		 if (watch.ExporterAddress == null)
		 {
			log.ErrorFormat("NetFlow Watch ({0}) exporter address was null.", watch.WatchId);
			return;
		 }

		 // A known watch ID is updated in place, so the conversations it has already gathered are
		 // kept.
		 if (conversationsByWatchId.TryGetValue(watch.WatchId, out var value))
		 {
			UpdateWatch(watch, value);
		 }
		 else
		 {
			AddWatch(watch);
		 }
	  }

	  public void Aggregate(Packet packet)
	  {
		 try
		 {
			// Packets from an address that no watch uses are counted and dropped before any
			// parsing.
			if (!netFlowExporters.Contains(packet.Header.Source.EndPoint.Address))
			{
			   statistics.UnknownAggregationPackets.Increment(1);
			   return;
			}

			foreach (var flow in packet.FlowSets.OfType<DataFlowSet>())
			{
			   // Only the first record is checked, so the whole flow set is either aggregated or
			   // skipped based on that record's fields.
			   var first = flow.FirstOrDefault();

			   if (first != null && IsAggregationRecord(first))
			   {
				  foreach (DataRecord record in flow)
				  {
					 var summary = DataRecordSummary.Create(record);
					 var exporterInterfaceIn = new ExporterKey(packet.Header.Source.EndPoint.Address, summary.InterfaceIn);
					 var exporterInterfaceOut = new ExporterKey(packet.Header.Source.EndPoint.Address, summary.InterfaceOut);

					 // Both calls always run, so a flow between two watched interfaces is added to
					 // both tables.
					 var inWatched = AddFlowRecord(exporterInterfaceIn, summary);
					 var outWatched = AddFlowRecord(exporterInterfaceOut, summary);

					 if (inWatched || outWatched)
					 {
						statistics.KnownAggregationRecords.Increment(1);
					 }
					 else
					 {
						// When neither interface is watched, both exporter keys are recorded as
						// unknown.
						statistics.UnknownExporters.Add(exporterInterfaceIn);
						statistics.UnknownExporters.Add(exporterInterfaceOut);
						statistics.UnknownAggregationRecords.Increment(1);
					 }
				  }
			   }
			}
		 }
		 catch (Exception ex)
		 {
			// Any failure is logged at debug level and swallowed, and the remaining records of the
			// packet are dropped.
			log.Debug("Error aggregating flow packet: " + ex);
		 }
	  }

	  public void ResetHour(DateTime currentHour)
	  {
		 foreach (var conversation in conversationsByExporter.Values)
		 {
			conversation.Reset(FlowPeriod.Hour);
		 }

		 Hour = currentHour;
	  }

	  public void ResetMinutes(DateTime currentMinutes)
	  {
		 foreach (var conversation in conversationsByExporter.Values)
		 {
			conversation.Reset(FlowPeriod.Minutes);
		 }

		 Minutes = currentMinutes;
	  }

	  /// <summary>
	  /// Only the timestamps and the unknown-exporter set are reset; the conversation tables are
	  /// left untouched.
	  /// </summary>
	  public void ResetDay(DateTime date)
	  {
		 Today = date.Date;
		 Hour = date.Date;
		 Minutes = date.Date;

		 statistics.UnknownExporters.Reset();
	  }

	  public override string ToString()
	  {
		 var result = new StringBuilder(4096);

		 result.Append("Today=").Append(Today).AppendLine();
		 result.Append("Hour=").Append(Hour).AppendLine();
		 result.AppendLine("***");
		 result.Append("Total Watches: ").Append(conversationsByWatchId.Count);
		 result.AppendLine();

		 foreach (var exporterByInterface in ExporterInterfaceConversations.Values)
		 {
			result.AppendLine("***");
			result.Append("WatchId=").Append(exporterByInterface.WatchId).AppendLine();
			result.Append("ExporterAddress=").Append(exporterByInterface.ExporterAddress).AppendLine();
			result.Append("InterfaceIndex=").Append(exporterByInterface.InterfaceIndex).AppendLine();
			result.Append("ConversationsCount=").Append(exporterByInterface.Items.Count).AppendLine();
		 }

		 return result.ToString();
	  }

	  private bool AddFlowRecord(ExporterKey exporter, DataRecordSummary summary)
	  {
		 if (!conversationsByExporter.TryGetValue(exporter, out var conversation))
		 {
			return false;
		 }

		 conversation.Add(summary);
		 return true;
	  }

	  private void AddWatch(NetFlowWatch watch)
	  {
		 var exporter = new ExporterKey(watch.ExporterAddress, (uint)watch.ExporterInterfaceIndex);
		 var conversation = new Conversations(exporter.ExporterAddress,
			exporter.InterfaceIndex,
			watch.WatchId)
		 {
			IsHighResolutionFlowEnabled = watch.IsHighResolutionFlowEnabled
		 };

		 try
		 {
			// The exporter map is updated first. A duplicate key throws before the watch-ID map or
			// the exporter counts change, so a rejected watch appears in neither map.
			conversationsByExporter.Add(exporter, conversation);
		 }
		 catch (ArgumentException)
		 {
			log.ErrorFormat("Cannot add Watch {0} as configuration already in use by Watch {1}: {2}",
			   watch.WatchId,
			   conversationsByExporter[exporter].WatchId,
			   exporter);
			return;
		 }

		 conversationsByWatchId.Add(watch.WatchId, conversation);

		 // Each registered watch adds one reference to its exporter address, which is what lets
		 // Aggregate accept packets from that address.
		 netFlowExporters.Increment(exporter.ExporterAddress);

		 log.InfoFormat("Added Watch {0}: {1}", watch.WatchId, exporter);
	  }

	  /// <summary>
	  /// A record qualifies when it carries the protocol, both ports, both addresses and both
	  /// interfaces, plus a byte count. The byte count must be either InBytes or both
	  /// InitiatorOctets and ResponderOctets, so a record with InitiatorOctets alone fails.
	  /// </summary>
	  private static bool ContainsRequiredFields(IEnumerable<FieldType> fieldTypes)
	  {
		 var fieldTypesSet = new HashSet<FieldType>(fieldTypes);

		 // Common fields.
		 if (!fieldTypesSet.Contains(FieldType.ProtocolIdentifier)) return false;
		 if (!fieldTypesSet.Contains(FieldType.L4SourcePort)) return false;
		 if (!fieldTypesSet.Contains(FieldType.L4DestinationPort)) return false;
		 if (!fieldTypesSet.Contains(FieldType.IpSourceAddress)) return false;
		 if (!fieldTypesSet.Contains(FieldType.IpDestinationAddress)) return false;
		 if (!fieldTypesSet.Contains(FieldType.IngressInterface)) return false;
		 if (!fieldTypesSet.Contains(FieldType.EgressInterface)) return false;
		 return fieldTypesSet.Contains(FieldType.InBytes) ||
			 (fieldTypesSet.Contains(FieldType.InitiatorOctets) && fieldTypesSet.Contains(FieldType.ResponderOctets));
	  }

	  private bool IsAggregationRecord(DataRecord record)
	  {
		 var foundFieldTypes = record.Select(field => field.FieldType);
		 return ContainsRequiredFields(foundFieldTypes);
	  }

	  public static bool IsAggregationTemplate(Template template)
	  {
		 // Templates other than data templates, such as option templates, never qualify.
		 if (!(template is DataTemplate dataTemplate)) return false;
		 var templateFields = dataTemplate.Fields.Select(field => field.FieldType);
		 return ContainsRequiredFields(templateFields);
	  }

	  private void UpdateWatch(NetFlowWatch watch, Conversations conversations)
	  {
		 // NOTE: Current interface config changed.
		 var newConfiguration = new ExporterKey(watch.ExporterAddress, (uint)watch.ExporterInterfaceIndex);
		 var oldConfiguration = new ExporterKey(conversations.ExporterAddress, conversations.InterfaceIndex);

		 // A change to high-resolution flow resets the minute counters even when the exporter
		 // interface stays the same.
		 if (conversations.IsHighResolutionFlowEnabled != watch.IsHighResolutionFlowEnabled)
		 {
			conversations.Reset(FlowPeriod.Minutes);
			conversations.IsHighResolutionFlowEnabled = watch.IsHighResolutionFlowEnabled;
		 }

		 if (newConfiguration.Equals(oldConfiguration))
		 {
			log.DebugFormat(
			   "Skipping watch {0} configuration as unchanged: {1}",
			   conversations.WatchId,
			   newConfiguration);
			return;
		 }

		 try
		 {
			// The new key is added before the old one is removed. If another watch already holds
			// the new key, the watch stays on its old interface, and only the high-resolution
			// change above takes effect.
			conversationsByExporter.Add(newConfiguration, conversations);
		 }
		 catch (ArgumentException)
		 {
			log.ErrorFormat(
			   "Cannot reconfigure Watch {0} as configuration already in use by Watch {1}: {2}",
			   conversations.WatchId,
			   conversationsByExporter[newConfiguration].WatchId,
			   newConfiguration);
			return;
		 }

		 conversationsByExporter.Remove(oldConfiguration);

		 // Exporter reference counts move only when the address changes; a change of interface
		 // alone leaves the counts as they are.
		 if (!oldConfiguration.ExporterAddress.Equals(newConfiguration.ExporterAddress))
		 {
			netFlowExporters.Increment(newConfiguration.ExporterAddress);
			netFlowExporters.Decrement(oldConfiguration.ExporterAddress);
			conversations.ExporterAddress = newConfiguration.ExporterAddress;
		 }

		 conversations.InterfaceIndex = newConfiguration.InterfaceIndex;

		 log.InfoFormat("Modified Watch {0}: {1}", conversations.WatchId, newConfiguration);
	  }
   }
}

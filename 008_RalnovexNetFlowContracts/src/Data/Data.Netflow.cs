namespace Ralnovex.NetFlow.Contracts.Data {

	#region Usings

	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Runtime.Serialization;
	using System.Text;
	using ProtoBuf;
	using Ralnovex.NetFlow.Contracts;
	#endregion

	/// <summary>
	/// Address talker, an IP address that is among the top talkers by bandwidth.
	/// </summary>
	[ProtoContract]
	public class AddressTalker {

		/// <summary>
		/// IP Address of the host.
		/// </summary>
		[ProtoMember(1)]
		public IPAddress IPAddress { get; set; }

		/// <summary>
		/// Byte count seen for this address.
		/// </summary>
		[ProtoMember(2)]
		public long TotalBytes { get; set; }

		/// <summary>
		/// Watch ID of the watch that produced this Address_Talker.
		/// </summary>
		[ProtoMember(3)]
		public int WatchId { get; set; }

		/// <summary>
		/// Report period of the watch.
		/// </summary>
		[ProtoMember(4)]
		public TimeSpan WatchPeriod { get; set; }

		/// <summary>
		/// IsOthers (summary Address_Talker for all, but the top few).
		/// </summary>
		[ProtoMember(5)]
		public bool IsOthers { get; set; }

		/// <summary>
		/// List of conversations.
		/// </summary>
		[ProtoMember(6)]
		public List<Conversation> Conversations { get; set; }

		/// <summary>
		/// Local time when this object was created.
		/// </summary>
		[ProtoMember(7)]
		public DateTime CreationTime { get; set; }

		/// <summary>
		/// Values read back from the wire are marked as UTC, and a missing conversation list
		/// becomes an empty one, so readers never meet null.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialised(StreamingContext context)
		{
			// SpecifyKind changes only the Kind flag and leaves the ticks alone; a local time read
			// in here would be labelled UTC without being shifted.
			CreationTime = DateTime.SpecifyKind(CreationTime, DateTimeKind.Utc);
			if(Conversations == null)
				Conversations = new List<Conversation>();
		}

		/// <summary>
		/// Convenient string representation for debugging and logging.
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			// Conversations are left out, so logging stays short whatever the list size.
			return String.Format("CreationTime: {0}, IsOthers: {1}, WatchPeriod: {2}, WatchId: {3}, TotalBytes: {4}, IPAddress: {5}",
				CreationTime, IsOthers, WatchPeriod, WatchId, TotalBytes, IPAddress);
		}
	}

	/// <summary>
	/// Conversation between a given pair of IP address and port.
	/// </summary>
	/// <remarks>TotalBytes uses two additional words - 8 bytes for each converstaion.</remarks>
	[ProtoContract]
	public class Conversation {

		/// <summary>
		/// Outside endpoint IP address.
		/// </summary>
		[ProtoMember(1)]
		public IPAddress OutsideIP { get; set; }

		/// <summary>
		/// Inside endpoint IP address.
		/// </summary>
		[ProtoMember(2)]
		public IPAddress InsideIP { get; set; }

		/// <summary>
		/// Server port (typically corresponding to TCP/UDP "service") as reported in the flow packet.
		/// </summary>
		[ProtoMember(3)]
		public ushort ServerPort { get; set; }

		/// <summary>
		/// Client port number reported in the last flow record packet (typically, though this one is often ephemeral).
		/// </summary>
		[ProtoMember(4)]
		public ushort LastClientPort { get; set; }

		/// <summary>
		/// Number of bytes saved from Outside to Inside.
		/// </summary>
		[ProtoMember(5)]
		public long BytesOutbound { get; set; }

		/// <summary>
		/// Number of bytes saved from Inside to Outside.
		/// </summary>
		[ProtoMember(6)]
		public long BytesInbound { get; set; }

		/// <summary>
		/// True if server is on the Outside.
		/// </summary>
		[ProtoMember(7)]
		public bool ServerOutside { get; set; }

		/// <summary>
		/// Time when a flow packet was last seen between the pair described by this Conversation.
		/// </summary>
		[ProtoMember(8)]
		public DateTime LastFlowTime { get; set; }

		/// <summary>
		/// Marks LastFlowTime as UTC after reading; the ticks themselves are left unchanged.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialised(StreamingContext context)
		{
			LastFlowTime = DateTime.SpecifyKind(LastFlowTime, DateTimeKind.Utc);
		}

		/// <summary>
		/// Protocol number (part of flow).
		/// </summary>
		[ProtoMember(9)]
		public byte Protocol { get; set; }

		/// <summary>
		/// Type Of Service field as reported in the flow packet (most often zerop).
		/// </summary>
		[ProtoMember(10)]
		public byte TypeOfService { get; set; }
	}

	/// <summary>
	/// A human-readable error.
	/// </summary>
	[DataContract]
	public class Error {

		/// <summary>
		/// Error message.
		/// </summary>
		[DataMember]
		public string Message { get; set; }

		/// <summary>
		/// Local time when the error was detected.
		/// </summary>
		/// <remarks>This is timestamped when the error message is serialised, so has all the caveats of that (serialisation delays may cause the stamp to miss the moment of initial detection).</remarks>
		[DataMember]
		public DateTime Timestamp { get; set; }
	}

	/// <summary>
	/// An exporter originating flows at Cisco NetFlow service.
	/// </summary>
	[DataContract]
	public class Exporter {
		/// <summary>
		/// IP address of the exporter.
		/// </summary>
		[DataMember]
		public IPAddress Address { get; set; }

		/// <summary>
		/// Exporter-specific interface number.
		/// </summary>
		[DataMember]
		public uint Interface { get; set; }
	}

	/// <summary>
	/// Netflow watch.
	/// </summary>
	[ProtoContract]
	public class NetFlowWatch {

		/// <summary>
		/// IP address of the Exporter device on which this watch is installed.
		/// </summary>
		[ProtoMember(1)]
		public IPAddress ExporterAddress { get; set; }

		/// <summary>
		/// ID of QoS watch for identifying in the event message.
		/// </summary>
		[ProtoMember(2)]
		public int WatchId { get; set; }

		/// <summary>
		/// Number of the interface to watch.
		/// </summary>
		[ProtoMember(3)]
		public int ExporterInterfaceIndex { get; set; }

		/// <summary>
		/// Specifies if high-resolution flow collection is configured for this watch.
		/// </summary>
		[ProtoMember(4, IsRequired = false)]
		public bool IsHighResolutionFlowEnabled { get; set; }

		/// <summary>
		/// Override to provide data relevant to debugging when the watch is printed out.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString() {
			// No separator comes before IsHighResolutionFlow, so log parsers must not split this
			// text on commas alone.
			var result = String.Format(
				"ExporterAddress: {0}, WatchId: {1}, ExporterInterfaceIndex: {2} IsHighResolutionFlow: {3}",
				ExporterAddress, WatchId, ExporterInterfaceIndex, IsHighResolutionFlowEnabled);

			return result;
		}
	}

	/// <summary>
	/// Netflow watch configuration.
	/// </summary>
	[ProtoContract]
	public class NetFlowWatchConfiguration {

		/// <summary>
		/// The set of watches held by the module.
		/// </summary>
		[ProtoMember(1)]
		public List<NetFlowWatch> NetFlowWatches { get; set; }

		/// <summary>
		/// protobuf-net writes no entry for an empty list, so an empty configuration reads back as
		/// null; this restores it to an empty list.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			if(NetFlowWatches == null)
				NetFlowWatches = new List<NetFlowWatch>();
		}
	}

	/// <summary>
	/// Port talker, TCP or UDP port that is among the top talkers by bandwidth.
	/// </summary>
	/// <remarks>The size of this objects is around 40 B.</remarks>
	[ProtoContract]
	public class PortTalker {

		/// <summary>
		/// Server part of the port number this Port_Talker refers to.
		/// </summary>
		[ProtoMember(1)]
		public ushort ServerPort { get; set; }

		/// <summary>
		/// IP Protocol this Port_Talker refers to.
		/// </summary>
		[ProtoMember(2)]
		public byte Protocol { get; set; }

		/// <summary>
		/// Total bandwidth seen for the port.
		/// </summary>
		/// <remarks>This value is cumulative for the given port.</remarks>
		[ProtoMember(3)]
		public long TotalBytes { get; set; }

		/// <summary>
		/// ID of the watch that produced this Port_Talker.
		/// </summary>
		[ProtoMember(4)]
		public int WatchId { get; set; }

		/// <summary>
		/// Report period of the watch.
		/// </summary>
		[ProtoMember(5)]
		public TimeSpan ReportPeriod { get; set; }

		/// <summary>
		/// True, if the talker is "others", the summary of all the talkers but the ones listed options.
		/// </summary>
		[ProtoMember(6)]
		public bool IsOthers { get; set; }

		/// <summary>
		/// List of conversations that correspond to this Port_Talker.
		/// </summary>
		[ProtoMember(7)]
		public List<Conversation> Conversations { get; set; }

		/// <summary>
		/// When this entity is created.
		/// </summary>
		[ProtoMember(8)]
		public DateTime CreationTime { get; set; }

		/// <summary>
		/// Same rule as AddressTalker: CreationTime is marked UTC and the conversation list is
		/// never null after reading.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialised(StreamingContext context)
		{
			CreationTime = DateTime.SpecifyKind(CreationTime, DateTimeKind.Utc);
			if(Conversations == null)
				Conversations = new List<Conversation>();
		}

		/// <summary>
		/// Override to provide data relevant to debugging when the watch is printed out.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString() {
			// ReportPeriod is printed under the label WatchPeriod, matching the AddressTalker
			// output.
			return String.Format("ServerPort: {0}, Protocol: {1}, TotalBytes: {2}, WatchId: {3}, WatchPeriod: {4}, IsOthers: {5}, CreationTime: {6}",
				ServerPort, Protocol, TotalBytes, WatchId, ReportPeriod, IsOthers, CreationTime);
		}
	}

	/// <summary>
	/// A network from which flows are arriving.
	/// </summary>
	[DataContract]
	public class SeenFlow
	{
		/// <summary>
		/// IP address of the flow.
		/// </summary>
		[DataMember]
		public IPAddress Address { get; set; }

		/// <summary>
		/// Exporter-specific interface number.
		/// </summary>
		[DataMember]
		public int Interface { get; set; }

		/// <summary>
		/// UTC time of last arrival.
		/// </summary>
		[DataMember]
		public DateTime LastSeen { get; set; }
	}

	/// <summary>
	/// A set of interesting flows (endpoints and interfaces).
	/// </summary>
	[DataContract]
	public sealed class SeenFlows
	{
		/// <summary>
		/// Can be null after reading, since no OnDeserialized hook sets a default here.
		/// </summary>
		[DataMember]
		public List<SeenFlow> Flows { get; set; }
	}

	/// <summary>
	/// NetFlow module operational statistics.
	/// </summary>
	[DataContract]
	public class Statistics {

		/// <summary>
		/// Time when the statistics were calculated.
		/// </summary>
		[DataMember]
		public DateTime DateTimeUtc { get; set; }

		/// <summary>
		/// Number of configured active watches.
		/// </summary>
		[DataMember]
		public Int16 ActiveWatches { get; set; }

		/// <summary>
		/// Number of known aggregation records collected.
		/// </summary>
		[DataMember]
		public long KnownAggregationRecords { get; set; }

		/// <summary>
		/// How much memory had been saved by transforming 1 per (src, dst) pair packets to 1 per prefix pair, also number of packets seen multiplied by 12.
		/// </summary>
		[DataMember]
		public long SavedBytes { get; set; }

		/// <summary>
		/// Number of unknown aggregation IDs seen.
		/// </summary>
		[DataMember]
		public long UnknownAggregationPackets { get; set; }

		/// <summary>
		/// Number of v5+ records that use an unknown aggregation schema.
		/// </summary>
		[DataMember]
		public long UnknownAggregationRecords { get; set; }

		/// <summary>
		/// Number of received v5 packets.
		/// </summary>
		[DataMember]
		public long V5Packets { get; set; }

		/// <summary>
		/// Number of received v9 packets.
		/// </summary>
		[DataMember]
		public long V9Packets { get; set; }

		/// <summary>
		/// Number of received v10 IPFIX packets.
		/// </summary>
		[DataMember]
		public long V10Packets { get; set; }

		/// <summary>
		/// Number of packets of unsupported version received from Cisco exporters.
		/// </summary>
		[DataMember]
		public long VersionNotSupportedPackets { get; set; }

		/// <summary>
		/// Number of configured watches.
		/// </summary>
		[DataMember]
		public Int16 Watches { get; set; }
	}

	/// <summary>
	/// Top talkers for a specific watch.
	/// </summary>
	[ProtoContract]
	public class TopTalkers {

		/// <summary>
		/// The top devices by downstream bandwidth.
		/// </summary>
		[ProtoMember(4)]
		public List<AddressTalker> TopAddressTalkersIn { get; set; }

		/// <summary>
		/// The top devices by upstream bandwidth.
		/// </summary>
		[ProtoMember(5)]
		public List<AddressTalker> TopAddressTalkersOut { get; set; }

		/// <summary>
		/// True, if all the Top_Talkers sets are empty, or not set.
		/// </summary>
		public bool IsEmpty {
			// Null and empty lists count the same, so this holds both before and after
			// OnDeserialized has run.
			get {
				if(TopAddressTalkersIn != null && TopAddressTalkersIn.Count != 0)
					return false;
				if(TopAddressTalkersOut != null && TopAddressTalkersOut.Count != 0)
					return false;
				if(TopPortTalkersIn != null && TopPortTalkersIn.Count != 0)
					return false;
				if(TopPortTalkersOut != null && TopPortTalkersOut.Count != 0)
					return false;
				return true;
			}
		}

		/// <summary>
		/// The top ports by downstream bandwidth.
		/// </summary>
		[ProtoMember(2)]
		public List<PortTalker> TopPortTalkersIn { get; set; }

		/// <summary>
		/// The top ports by upstream bandwidth.
		/// </summary>
		[ProtoMember(3)]
		public List<PortTalker> TopPortTalkersOut { get; set; }

		/// <summary>
		/// Watch ID containing the colleted top talkers.
		/// </summary>
		[ProtoMember(1)]
		public int WatchId { get; set; }

		/// <summary>
		/// After reading, all four lists are non-null even when the sender left them out, so later
		/// code can call Count or iterate without checks.
		/// </summary>
		[OnDeserialized]
		void OnDeserialized(StreamingContext context) {
			if(TopPortTalkersIn == null)
				TopPortTalkersIn = new List<PortTalker>();
			if(TopPortTalkersOut == null)
				TopPortTalkersOut = new List<PortTalker>();
			if(TopAddressTalkersIn == null)
				TopAddressTalkersIn = new List<AddressTalker>();
			if(TopAddressTalkersOut == null)
				TopAddressTalkersOut = new List<AddressTalker>();
		}

		/// <summary>
		/// Override to provide data relevant to debugging when the object is printed out.
		/// </summary>
		public override string ToString() {
			// Starts with 4 KB of capacity; longer output makes the builder grow.
			var sb = new StringBuilder(4 * 1024);

			// The lists are printed in the order port in, port out, address in, address out, each
			// followed by a blank line.
			sb.Append("WatchId=").Append(WatchId).AppendLine();
			if(TopPortTalkersIn != null)
				sb.Append("TopPortTalkersIn=\n").Append(String.Join("\n", TopPortTalkersIn)).AppendLine().AppendLine();
			if(TopPortTalkersOut != null)
				sb.Append("TopPortTalkersOut=\n").Append(String.Join("\n", TopPortTalkersOut)).AppendLine().AppendLine();
			if(TopAddressTalkersIn != null)
				sb.Append("TopAddressTalkersIn=\n").Append(String.Join("\n", TopAddressTalkersIn)).AppendLine().AppendLine();
			if(TopAddressTalkersOut != null)
				sb.Append("TopAddressTalkersOut=\n").Append(String.Join("\n", TopAddressTalkersOut)).AppendLine().AppendLine();
			return sb.ToString();
		}
	}

	/// <summary>
	/// Collection of top talkers for many watches.
	/// </summary>
	[ProtoContract]
	public class TopTalkersCollection {

		/// <summary>
		/// Top talker collections, one per watch.
		/// </summary>
		[ProtoMember(1)]
		public List<TopTalkers> TopTalkers { get; set; }

		/// <summary>
		/// An empty collection arrives as null over protobuf, so it is set back to an empty list
		/// here.
		/// </summary>
		[OnDeserialized]
		void OnDeserialized(StreamingContext context) {
			if(TopTalkers == null)
				TopTalkers = new List<TopTalkers>();
		}

		/// <summary>
		/// Override to provide data relevant to debugging when the TopTalkersCollection is printed out.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString() {
			// Each TopTalkers is rendered by its own ToString, separated by a line of three
			// asterisks.
			if(TopTalkers == null)
				return base.ToString();
			else
				return String.Join("***\n", TopTalkers);
		}
	}

	/// <summary>
	/// Collection of all IP addresses that are active, but are not configured for application vision.
	/// </summary>
	[DataContract]
	public class UnknownExportersCollection {
		/// <summary>
		/// Time of summarisation.
		/// </summary>
		[DataMember]
		public DateTime DateTimeUtc { get; set; }

		/// <summary>
		/// List of exporters.
		/// </summary>
		[DataMember]
		public List<Exporter> Exporters { get; set; }
	}
}

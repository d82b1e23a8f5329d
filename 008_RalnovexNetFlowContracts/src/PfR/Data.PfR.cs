/*
 * Mirrors the AppVis contracts for application discovery: a configuration with an interval and
 * watch list, discovered applications per watch, and a watch type. These are distinct types from
 * their AppVis namesakes, so values have to be copied across rather than cast.
 */
namespace Ralnovex.NetFlow.Contracts.PfR
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using Ralnovex.NetFlow.Contracts;

	#endregion

	/// <summary>
	/// How long high resolution flows must be in receiver/statistics to enable exporters/create watches etc.
	/// </summary>
	[DataContract]
	public sealed class AppDiscoveryConfiguration
	{
		[DataMember]
		public TimeSpan Interval { get; set; }

		[DataMember]
		public List<DiscoveryWatch> Watches { get; set; }
	}

	[DataContract]
	public class DiscoveredApplication
	{
		[DataMember]
		public long ApplicationId { get; set; }

		[DataMember]
		public byte Dscp { get; set; }

		[DataMember]
		public int WatchId { get; set; }

		[DataMember]
		public DateTime Timestamp { get; set; }

		[DataMember]
		public long Volume { get; set; }
	}

	[DataContract]
	public class DiscoveredApplications
	{
		[DataMember]
		public List<DiscoveredApplication> Applications { get; set; }
	}

	[DataContract]
	public sealed class DiscoveryWatch
	{
		[DataMember]
		public int WatchId { get; set; }

		/// <summary>
		/// Has no DataMember attribute, so contract serialization skips it and a deserialized watch
		/// reads 0 here.
		/// </summary>
		public int LocationId { get; set; }

		[DataMember]
		public string Address { get; set; }

		[DataMember]
		public int InterfaceIndex { get; set; }
	}
}

/*
 * Defines the data contracts for application visibility: a configuration with an interval and a
 * list of watches, and discovered applications reported per watch with DSCP, timestamp and volume.
 * The comparer tells whether two watches, or two ordered watch lists, name the same location,
 * address and interface.
 */
namespace Ralnovex.NetFlow.Contracts.AppVis
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using Ralnovex.NetFlow.Contracts;

	#endregion

	/// <summary>
	/// How long high resolution flows must be in receiver/statistics to enable exporters/create watches etc.
	/// </summary>
	[DataContract]
	public sealed class AppVisConfiguration
	{
		[DataMember]
		public TimeSpan Interval { get; set; }

		[DataMember]
		public List<AppVisWatch> Watches { get; set; }
	}

	[DataContract]
	public sealed class AppVisWatch
	{
		[DataMember]
		public int WatchId { get; set; }

		/// <summary>
		/// Without a DataMember attribute this is left out of contract serialization, so a
		/// deserialized watch reads 0 here, and that value still takes part in comparer equality.
		/// </summary>
		public int LocationId { get; set; }

		[DataMember]
		public string Address { get; set; }

		[DataMember]
		public int InterfaceIndex { get; set; }
	}

	public sealed class AppVisWatchEqualityComparer: IEqualityComparer<AppVisWatch>
	{
		public static AppVisWatchEqualityComparer Instance { get; } = new AppVisWatchEqualityComparer();

		public bool Equals(AppVisWatch x, AppVisWatch y)
		{
			if(ReferenceEquals(x, y))
				return true;
			if(x == null)
				return false;
			if(y == null)
				return false;
			if(x.GetType() != y.GetType())
				return false;

			// WatchId is ignored, so watches with different IDs but the same location, address and
			// interface are equal; Address compares case-sensitively, and two null addresses
			// match.
			return x.LocationId == y.LocationId && String.Equals(x.Address, y.Address) && x.InterfaceIndex == y.InterfaceIndex;
		}

		public bool Equals(IList<AppVisWatch> x, IList<AppVisWatch> y)
		{
			if(ReferenceEquals(x, y))
				return true;
			if(x == null)
				return false;
			if(y == null)
				return false;

			// Order and length matter: the same watches in another order compare unequal.
			return x.SequenceEqual(y, this);
		}

		public int GetHashCode(AppVisWatch obj)
		{
			// Hashes the three fields Equals uses; for LocationId 1, null Address and
			// InterfaceIndex 2 it gives 1*397^0 = 397, then 397*397^2 = 157611, with unchecked
			// letting larger products wrap.
			unchecked
			{
				var hashCode = obj.LocationId;
				hashCode = (hashCode * 397) ^ (obj.Address != null ? obj.Address.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ obj.InterfaceIndex.GetHashCode();
				return hashCode;
			}
		}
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
}

/*
 * Represents a discovered device that carries host details, a link, a location and a watch
 * collection, with value equality over those members plus the base state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using JsonSubTypes;
using Newtonsoft.Json;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;

namespace Ralnovex.Driver.ThousandEyes {
	[AutoDiscovered]
	[Manufacturer( Name = "ThousandEyes" )]
	[DeviceCategory( Category = DeviceCategory.EndPoint )]
	[JsonObject( NamingStrategyType = typeof( Newtonsoft.Json.Serialization.CamelCaseNamingStrategy ) )]
	[ExcludesTrafficLoad( WatchType.Report )]
	[ExcludesLineAvailability( WatchType.Report )]
	[SupportsPerformanceAgentGraph( WatchType.Report )]
	public sealed class Device : NetworkDevice, ILocatable, IDeviceInformation, ILinkable, IPollable {
		/// <summary>
		/// Reference identity returns true at once; otherwise obj must be a Device and pass the
		/// member comparison.
		/// </summary>
		[SuppressMessage( "ReSharper", "JoinNullCheckWithUsage" )]
		public override bool Equals( object obj ) {
			if ( ReferenceEquals( this, obj ) ) {
				return true;
			}

			return obj is Device target && Equals( target );
		}

		/// <summary>
		/// object.Equals handles a null Host, Link or Location on either side; Watches are compared
		/// element by element in order.
		/// </summary>
		private bool Equals( Device other ) {
			return base.Equals( other ) && Equals( Host, other.Host ) && Equals( Link, other.Link ) && Equals( Location, other.Location ) && Watches.SequenceEqual( other.Watches );
		}

		public Device( string id ) : base( id ) {
			Watches = new WatchCollection();
		}

		public HostDetails Host { get; set; }
		public Uri Link { get; set; }
		public Location Location { get; set; }
		public WatchCollection Watches { get; }

		/// <summary>
		/// Only the base state feeds the hash; the extra members compared in Equals do not change
		/// it.
		/// </summary>
		public override int GetHashCode() {
			return base.GetHashCode();
		}
	}

}

using System;
using System.Collections.Generic;

namespace TorteTro
{
	/// <summary>
	/// Contains information about the structure of a Netflow packet/datagram.
	/// </summary>
	public sealed class Packet
	{
		/// <summary>
		/// Constructs a <see cref="Packet" /> object.
		/// </summary>
		/// <param name="header">A <see cref="Header" /> object describing the packet/datagram.</param>
		/// <param name="flowSets">A list of <see cref="FlowSet" /> objects contained in the datagram.</param>
		/// <exception cref="ArgumentNullException"><paramref name="header" /> is <c>null</c> OR <paramref name="flowSets" /> is <c>null</c>.</exception>
		public Packet(Header header, IList<FlowSet> flowSets)
		{
			// Both arguments are checked before either is stored, so a constructed Packet never
			// holds a null header or flow set list.
			if (header == null)
				throw new ArgumentNullException("header");

			if (flowSets == null)
				throw new ArgumentNullException("flowSets");

			this.Header = header;
			FlowSets = new FlowSetCollection(flowSets);
		}

		/// <summary>
		/// Gets a the header describing the packet/datagram.
		/// </summary>
		public Header Header { get; private set; }

		/// <summary>
		/// Gets a collection of flow sets contained in the packet/datagram.
		/// </summary>
		public FlowSetCollection FlowSets { get; private set; }
	}
}

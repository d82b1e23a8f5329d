using System;
using System.Collections.Generic;

namespace Ralnovex.Driver
{
	/// <summary>
	///     Event args for <see cref="IDevice" />s that are added.
	/// </summary>
	public sealed class DevicesAddedEventArgs: EventArgs
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="DevicesAddedEventArgs" /> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="devices">The devices.</param>
		/// <exception cref="System.ArgumentNullException">
		///     parent
		///     or
		///     devices
		/// </exception>
		public DevicesAddedEventArgs(IDevice parent, List<IDevice> devices)
		{
			// Both values are required. The list is kept by reference, not copied, so later
			// changes to it are visible through Devices.
			Parent = parent ?? throw new ArgumentNullException("parent");
			Devices = devices ?? throw new ArgumentNullException("devices");
		}

		/// <summary>
		///     Gets the devices.
		/// </summary>
		public List<IDevice> Devices { get; }

		/// <summary>
		///     Gets the parent (the controller for the <see cref="Devices" />).
		/// </summary>
		/// <value>The parent.</value>
		public IDevice Parent { get; }
	}
}

using System;
using System.Collections.Generic;

namespace Ralnovex.Driver
{
	/// <summary>
	///     Event args for <see cref="IDevice" />s that are deleted.
	/// </summary>
	public sealed class DevicesDeletedEventArgs: EventArgs
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="DevicesDeletedEventArgs" /> class.
		/// </summary>
		/// <param name="devices">The devices.</param>
		public DevicesDeletedEventArgs(List<IDevice> devices)
		{
			// The list is kept by reference, not copied.
			Devices = devices ?? throw new ArgumentNullException("devices");
		}

		/// <summary>
		///     Gets the devices.
		/// </summary>
		public List<IDevice> Devices { get; }
	}
}

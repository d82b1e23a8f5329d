using System;
using System.Collections.Generic;

namespace Ralnovex.Driver
{
	/// <summary>
	///     Event args for <see cref="IDevice" />s that are updated.
	/// </summary>
	public sealed class DevicesUpdatedEventArgs
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="DevicesUpdatedEventArgs" /> class.
		/// </summary>
		/// <param name="devices">The devices.</param>
		/// <exception cref="System.ArgumentNullException">devices</exception>
		public DevicesUpdatedEventArgs(IEnumerable<IDevice> devices)
		{
			if (devices == null)
			{
				throw new ArgumentNullException("devices");
			}

			// Copies the sequence, so later changes to the source do not alter Devices.
			Devices = new List<IDevice>(devices);
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="DevicesUpdatedEventArgs" /> class.
		/// </summary>
		/// <param name="device">The devices.</param>
		/// <exception cref="System.ArgumentNullException">devices</exception>
		public DevicesUpdatedEventArgs(IDevice device)
		{
			if (device == null)
			{
				throw new ArgumentNullException("device");
			}

			// A single IDevice argument binds to this overload rather than to the params one.
			Devices = new List<IDevice> {device};
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="DevicesUpdatedEventArgs" /> class.
		/// </summary>
		/// <param name="devices">The devices.</param>
		/// <exception cref="System.ArgumentNullException">devices</exception>
		public DevicesUpdatedEventArgs(params IDevice[] devices)
		{
			// Calling with no arguments yields an empty list. DeviceHost ignores empty
			// notifications.
			if (devices == null)
			{
				throw new ArgumentNullException("devices");
			}

			Devices = new List<IDevice>(devices);
		}

		/// <summary>
		///     Gets the devices.
		/// </summary>
		public List<IDevice> Devices { get; }
	}
}

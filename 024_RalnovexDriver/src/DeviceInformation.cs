namespace Ralnovex.Driver
{
	/// <summary>
	///     Provides data about a Device.
	/// </summary>
	public sealed class DeviceInformation: IDeviceInformation
	{
		/// <summary>
		///     Gets or sets the host.
		/// </summary>
		/// <value>The host.</value>
		public HostDetails Host { get; set; }
	}
}

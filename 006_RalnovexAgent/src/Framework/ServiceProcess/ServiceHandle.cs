using Microsoft.Win32.SafeHandles;

namespace Ralnovex.Agent.Framework.ServiceProcess
{
	/// <summary>
	/// The state of a service handle that's used when opening a service.
	/// </summary>
	internal sealed class ServiceHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="ServiceHandle" /> class.
		/// </summary>
		public ServiceHandle()
			: base( true )
		{
		}

		/// <summary>
		/// Releases the underlying service handle.
		/// </summary>
		/// <returns><code>true</code> if succesful; otherwise, <code>false</code>.</returns>
		protected override bool ReleaseHandle()
		{
			// Runs once, on dispose or finalisation; the base class skips it for handles of zero
			// or -1.
			return NativeMethods.CloseServiceHandle( handle );
		}
	}
}

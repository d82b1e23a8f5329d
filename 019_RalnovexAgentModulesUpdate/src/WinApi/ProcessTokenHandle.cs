/*
 * Owned Win32 handle, invalid at zero or minus one, closed through NativeMethods.CloseHandle on
 * release.
 */
using Microsoft.Win32.SafeHandles;

namespace Ralnovex.Agent.Modules.Update.WinApi
{
	internal class ProcessTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		public ProcessTokenHandle()
			: base(true)
		{
		}

		protected override bool ReleaseHandle()
		{
			return NativeMethods.CloseHandle(handle);
		}
	}
}

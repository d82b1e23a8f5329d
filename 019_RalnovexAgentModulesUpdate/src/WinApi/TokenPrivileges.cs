/*
 * Interop struct: a privilege count plus one inline privilege entry, marshaled as a fixed
 * one-element array.
 */
using System.Runtime.InteropServices;

namespace Ralnovex.Agent.Modules.Update.WinApi
{
	public struct TokenPrivileges
	{
		public uint PrivilegeCount { get; set; }

		[field: MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
		public LuidAndAttributes[] Privileges { get; set; }
	}
}

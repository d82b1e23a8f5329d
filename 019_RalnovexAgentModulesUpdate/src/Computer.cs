using System.ComponentModel;
using System.Runtime.InteropServices;
using Ralnovex.Agent.Modules.Update.WinApi;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// This machine: reboots it with the shutdown privilege of the service's process.
    /// </summary>
    public sealed class Computer : IComputer
    {
        public void Reboot()
        {
            if (!NativeMethods.OpenProcessToken(NativeMethods.GetCurrentProcess(), NativeMethods.TokenAdjustPrivileges | NativeMethods.TokenQuery, out var token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            using (token)
            {
                if (!NativeMethods.LookupPrivilegeValue(null, NativeMethods.SeShutdownName, out var luid))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                var privileges = new TokenPrivileges
                {
                    PrivilegeCount = 1,
                    Privileges = new[] { new LuidAndAttributes { Luid = luid, Attributes = NativeMethods.SePrivilegeEnabled } },
                };
                if (!NativeMethods.AdjustTokenPrivileges(token, false, ref privileges, 0, System.IntPtr.Zero, System.IntPtr.Zero))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }

            if (!NativeMethods.ExitWindowsEx(NativeMethods.ExitWindowsReboot | NativeMethods.ExitWindowsForceIfHung, NativeMethods.ShutdownReasonPlannedApplicationInstallation))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }
    }
}

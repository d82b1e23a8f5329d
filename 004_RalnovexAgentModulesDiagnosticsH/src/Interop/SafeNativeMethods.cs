/*
 * Wraps the Windows GlobalMemoryStatusEx call, which fills a MEMORYSTATUSEX passed in and out as a
 * class.
 */
using System.Runtime.InteropServices;

namespace Ralnovex.Agent.Modules.Diagnostics.Interop
{
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// The machine's physical memory, or null when the call fails.
        /// </summary>
        public static MEMORYSTATUSEX GlobalMemoryStatusEx()
        {
            var status = new MEMORYSTATUSEX();
            // The native call writes into status itself; a false return gives null instead.
            return GlobalMemoryStatusEx(status) ? status : null;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX lpBuffer);

        /// <summary>
        /// Sequential layout keeps the fields in the native structure's order, so none may be moved
        /// or removed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal sealed class MEMORYSTATUSEX
        {
            /// <summary>
            /// The call reads dwLength first and needs it set to the structure's size, so each new
            /// instance carries it.
            /// </summary>
            public uint dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }
    }
}

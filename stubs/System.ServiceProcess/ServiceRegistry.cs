// Part of the System.ServiceProcess stand-in (Linux has no Windows service manager): services are
// recorded in Mono's registry under HKLM\SYSTEM\CurrentControlSet\Services\<name>, as on Windows,
// with ImagePath and DisplayName from the installer, and ProcessId and State written by the
// process that hosts the service, so that other processes can read its status.
using Microsoft.Win32;

namespace System.ServiceProcess
{
    internal static class ServiceRegistry
    {
        internal const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";

        internal static RegistryKey Open(string serviceName, bool writable)
        {
            return writable
                ? Registry.LocalMachine.CreateSubKey(ServicesKey + @"\" + serviceName)
                : Registry.LocalMachine.OpenSubKey(ServicesKey + @"\" + serviceName);
        }

        internal static void SetState(string serviceName, ServiceControllerStatus state, int processId)
        {
            using (var key = Open(serviceName, true))
            {
                key.SetValue("State", (int)state);
                key.SetValue("ProcessId", processId);
            }
        }
    }
}

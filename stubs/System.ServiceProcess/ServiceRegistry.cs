// Part of the System.ServiceProcess stand-in (Linux has no Windows service manager): services are
// recorded in Mono's registry under HKLM\SYSTEM\CurrentControlSet\Services\<name>, as on Windows,
// with ImagePath, DisplayName and ServiceName from the installer, and ProcessId and State written by the
// process that hosts the service, so that other processes can read its status.
using Microsoft.Win32;

namespace System.ServiceProcess
{
    internal static class ServiceRegistry
    {
        internal const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";

        /// <summary>
        /// Mono's registry keeps key names in lower case, so a written key also records the
        /// service's name as given, in its ServiceName value.
        /// </summary>
        internal static RegistryKey Open(string serviceName, bool writable)
        {
            if (!writable)
            {
                return Registry.LocalMachine.OpenSubKey(ServicesKey + @"\" + serviceName);
            }

            var key = Registry.LocalMachine.CreateSubKey(ServicesKey + @"\" + serviceName);
            key.SetValue("ServiceName", serviceName);
            return key;
        }

        internal static string[] ServiceNames()
        {
            using (var services = Registry.LocalMachine.OpenSubKey(ServicesKey))
            {
                var names = services?.GetSubKeyNames() ?? new string[0];
                for (var i = 0; i < names.Length; i++)
                {
                    using (var service = services.OpenSubKey(names[i]))
                    {
                        names[i] = service?.GetValue("ServiceName") as string ?? names[i];
                    }
                }

                return names;
            }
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

// Stand-in for the service installers of System.ServiceProcess (Linux has no Windows service
// manager): installing a service (installutil) records it under
// HKLM\SYSTEM\CurrentControlSet\Services\<name> in Mono's registry with its ImagePath (the
// installed assembly) and display name; uninstalling removes the record.
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceAccount
    {
        LocalService = 0,
        NetworkService = 1,
        LocalSystem = 2,
        User = 3,
    }

    public enum ServiceStartMode
    {
        Boot = 0,
        System = 1,
        Automatic = 2,
        Manual = 3,
        Disabled = 4,
    }

    public class ServiceProcessInstaller : ComponentInstaller
    {
        public ServiceAccount Account { get; set; } = ServiceAccount.User;

        public string Username { get; set; }

        public string Password { get; set; }

        public override void CopyFromComponent(IComponent component)
        {
        }
    }

    public class ServiceInstaller : ComponentInstaller
    {
        public string ServiceName { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public ServiceStartMode StartType { get; set; } = ServiceStartMode.Manual;

        public override void CopyFromComponent(IComponent component)
        {
            if (component is ServiceBase service)
            {
                ServiceName = service.ServiceName;
            }
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Unlike the real ServiceInstaller, which registers the service with the Windows
            // service control manager, this stub only writes these registry values: Start holds
            // the StartType number (Manual gives 3), and State begins as Stopped (1).
            using (var key = ServiceRegistry.Open(ServiceName, true))
            {
                key.SetValue("ImagePath", Context.Parameters["assemblypath"]);
                key.SetValue("DisplayName", DisplayName ?? ServiceName);
                key.SetValue("Description", Description ?? string.Empty);
                key.SetValue("Start", (int)StartType);
                key.SetValue("State", (int)ServiceControllerStatus.Stopped);
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            Registry.LocalMachine.DeleteSubKeyTree(ServiceRegistry.ServicesKey + @"\" + ServiceName, false);
        }
    }
}

// Stand-in for WixToolset.Dtf.WindowsInstaller (not served by any registry): the installation
// contexts that a product query names.
using System;

namespace WixToolset.Dtf.WindowsInstaller
{
    [Flags]
    public enum UserContexts
    {
        None = 0,
        UserManaged = 1,
        UserUnmanaged = 2,
        Machine = 4,
        All = UserManaged | UserUnmanaged | Machine,
    }
}

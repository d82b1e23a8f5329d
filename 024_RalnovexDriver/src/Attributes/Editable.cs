using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    /// <summary>
    /// Values are combined as flags, so Create | Update allows editing in both cases.
    /// </summary>
    [Flags]
    public enum Editable
    {
        None = 0,
        Create = 1 << 0,
        Update = 1 << 1,

        // The names the drivers give the same settings.
        Construction = Create,
        Read = None,

        // Set when the device is provisioned; and then monitored too.
        AtProvision = Create,
        AtProvisionAndMonitor = Create | Update,

        // The Meraki driver's names: a setting of the root device, set at creation and changed
        // later; and one changed later.
        Root = Create | Update,
        Write = Update
    }
}

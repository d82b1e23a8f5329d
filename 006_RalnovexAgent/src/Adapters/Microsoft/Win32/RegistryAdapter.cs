/*
 * Exposes the registry's root hives as IRegistryKey. Every property read builds a new adapter
 * around the static root key, so two reads never return the same adapter object.
 */
using Microsoft.Win32;

namespace Ralnovex.Agent.Adapters.Microsoft.Win32 {
    public sealed class RegistryAdapter : IRegistry {
        public IRegistryKey ClassesRoot => new RegistryKeyAdapter(Registry.ClassesRoot);

        public IRegistryKey CurrentConfig => new RegistryKeyAdapter(Registry.CurrentConfig);

        public IRegistryKey CurrentUser => new RegistryKeyAdapter(Registry.CurrentUser);

        public IRegistryKey LocalMachine => new RegistryKeyAdapter(Registry.LocalMachine);

        public IRegistryKey PerformanceData => new RegistryKeyAdapter(Registry.PerformanceData);

        public IRegistryKey Users => new RegistryKeyAdapter(Registry.Users);
    }
}

/*
 * Forwards each IRegistryKey member to one wrapped RegistryKey and hands sub keys back as new
 * adapters through Wrap. Each sub key adapter holds its own key, so the caller must close or
 * dispose it separately from its parent.
 */
using Microsoft.Win32;

namespace Ralnovex.Agent.Adapters.Microsoft.Win32 {
    /// <summary>
    /// Wraps a RegistryKey; a sub key that cannot be opened or created comes back as null.
    /// </summary>
    public sealed class RegistryKeyAdapter : IRegistryKey {
        private readonly RegistryKey key;

        public RegistryKeyAdapter(RegistryKey key) {
            this.key = key;
        }

        public string Name => key.Name;

        public void Close() => key.Close();

        public IRegistryKey CreateSubKey(string subkey, RegistryKeyPermissionCheck permissionCheck) => Wrap(key.CreateSubKey(subkey, permissionCheck));

        public string[] GetSubKeyNames() => key.GetSubKeyNames();

        public object GetValue(string name) => key.GetValue(name);

        /// <summary>
        /// The default is returned when the value name is absent; the overload without one returns
        /// null in that case.
        /// </summary>
        public object GetValue(string name, object defaultValue) => key.GetValue(name, defaultValue);

        public IRegistryKey OpenSubKey(string name) => Wrap(key.OpenSubKey(name));

        public IRegistryKey OpenSubKey(string name, bool writable) => Wrap(key.OpenSubKey(name, writable));

        public IRegistryKey OpenSubKey(string name, RegistryKeyPermissionCheck permissionCheck) => Wrap(key.OpenSubKey(name, permissionCheck));

        public void SetValue(string name, object value) => key.SetValue(name, value);

        public void Dispose() => key.Dispose();

        /// <summary>
        /// Wrapping null would give an adapter that throws on first use, so a missing key stays
        /// null for the caller to test.
        /// </summary>
        private static IRegistryKey Wrap(RegistryKey subKey) => subKey == null ? null : new RegistryKeyAdapter(subKey);
    }
}

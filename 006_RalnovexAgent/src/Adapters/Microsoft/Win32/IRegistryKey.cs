/*
 * Disposable registry key abstraction that reports its name, lists subkey names, reads values with
 * or without a fallback default, and writes values. It also opens or creates subkeys, returning
 * each as a further IRegistryKey that is itself disposable.
 */
using System;
using Microsoft.Win32;

namespace Ralnovex.Agent.Adapters.Microsoft.Win32 {
    public interface IRegistryKey : IDisposable {
        string Name { get; }
        void Close();

        IRegistryKey CreateSubKey(
            string subkey,
            RegistryKeyPermissionCheck permissionCheck);

        string[] GetSubKeyNames();
        object GetValue(string name);
        object GetValue(string name, object defaultValue);
        IRegistryKey OpenSubKey(string name);
        IRegistryKey OpenSubKey(string name, bool writable);

        IRegistryKey OpenSubKey(
            string name,
            RegistryKeyPermissionCheck permissionCheck);

        void SetValue(string name, object value);
    }
}

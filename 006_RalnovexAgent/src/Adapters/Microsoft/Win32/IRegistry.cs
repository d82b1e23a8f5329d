namespace Ralnovex.Agent.Adapters.Microsoft.Win32 {
    /// <summary>
    /// Registry root access behind an interface so registry-dependent code can run against fakes in
    /// tests.
    /// </summary>
    public interface IRegistry {

        /// <summary>
        ///   Retrieves a new <see cref="IRegistryKey" />that represents the
        ///   HKEY_CLASSES_ROOT base key.
        /// </summary>
        /// <returns>
        ///   A <see cref="IRegistryKey" />representing the
        ///   HKEY_CLASSES_ROOT base key.
        /// </returns>
        IRegistryKey ClassesRoot { get; }

        /// <summary>
        ///   Retrieves a new <see cref="IRegistryKey" />that represents the
        ///   HKEY_CURRENT_CONFIG base key.
        /// </summary>
        /// <returns>
        ///   A <see cref="IRegistryKey" />representing the
        ///   HKEY_CURRENT_CONFIG base key.
        /// </returns>
        IRegistryKey CurrentConfig { get; }

        /// <summary>
        ///   Retrieves a new <see cref="IRegistryKey" />that represents the
        ///   HKEY_CURRENT_USER base key.
        /// </summary>
        /// <returns>
        ///   A <see cref="IRegistryKey" />representing the
        ///   HKEY_CURRENT_USER base key.
        /// </returns>
        IRegistryKey CurrentUser { get; }

        /// <summary>
        ///   Retrieves a new <see cref="IRegistryKey" />that represents the
        ///   HKEY_LOCAL_MACHINE base key.
        /// </summary>
        /// <returns>
        ///   A <see cref="IRegistryKey" />representing the
        ///   HKEY_LOCAL_MACHINE base key.
        /// </returns>
        IRegistryKey LocalMachine { get; }

        /// <summary>
        ///   Retrieves a new <see cref="IRegistryKey" />that represents the
        ///   HKEY_PERFORMANCE_DATA key.
        /// </summary>
        /// <returns>
        ///   A <see cref="IRegistryKey" />representing the
        ///   HKEY_PERFORMANCE_DATA key.
        /// </returns>
        IRegistryKey PerformanceData { get; }

        /// <summary>
        ///   Retrieves a new <see cref="IRegistryKey" />that represents the
        ///   HKEY_USERS base key.
        /// </summary>
        /// <returns>
        ///   A <see cref="IRegistryKey" />representing the
        ///   HKEY_USERS base key.
        /// </returns>
        IRegistryKey Users { get; }
    }
}

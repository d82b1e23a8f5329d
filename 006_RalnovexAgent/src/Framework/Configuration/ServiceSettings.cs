/*
 * Reads and writes named values under one HKLM registry key per service name and version, with the
 * key's path built once in the constructor. Each get or set opens that key, touches one value and
 * closes the key again, so nothing is held open between calls.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Ralnovex.Agent.Framework.Configuration
{
    /// <summary>
    /// Values that the agent and a service share in the registry, under
    /// HKLM\SOFTWARE\belvoLio\Ralnovex\Agent\Services\{name}\{version}.
    /// </summary>
    public class ServiceSettings
    {
        private const string ServicesPath = @"SOFTWARE\belvoLio\Ralnovex\Agent\Services";
        private readonly string keyPath;

        /// <summary>
        /// A null module passes a null name on, so the other constructor throws
        /// ArgumentNullException for it.
        /// </summary>
        public ServiceSettings(ModuleName module)
            : this(module?.Name, module?.Version)
        {
        }

        public ServiceSettings(string name, Version version)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            if (version == null) throw new ArgumentNullException(nameof(version));
            // For example, name "Probe" and Version 1.2 give ServicesPath\Probe\1.2, since Version
            // prints only the parts it was given.
            keyPath = string.Format(CultureInfo.InvariantCulture, @"{0}\{1}\{2}", ServicesPath, name, version);
        }

        /// <summary>
        /// The arguments the service was last started with, joined by single spaces.
        /// </summary>
        public string CommandLine
        {
            get { return (string)GetValue("CommandLine"); }
            // RegistryKey.SetValue does not accept null, so null is stored as an empty string.
            set { SetValue("CommandLine", value ?? string.Empty); }
        }

        /// <summary>
        /// DateTime.MinValue when the service has never started.
        /// </summary>
        public DateTime LastStartDate
        {
            get
            {
                var text = (string)GetValue("LastStartDate");
                // Parsing the round-trip "o" text written below keeps the DateTime's Kind, so a
                // UTC value comes back as UTC.
                return text == null ? DateTime.MinValue : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            set { SetValue("LastStartDate", value.ToString("o", CultureInfo.InvariantCulture)); }
        }

        protected object GetValue(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                // Returns null when the key or the value does not exist yet; the key is opened
                // read-only.
                return key?.GetValue(name);
            }
        }

        protected void SetValue(string name, object value)
        {
            // Creates any missing part of the path before writing, so the first write for a
            // service makes its key.
            using (var key = Registry.LocalMachine.CreateSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                key.SetValue(name, value);
            }
        }
    }
}

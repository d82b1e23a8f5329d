/*
 * An immutable, validated record of one installed agent or module service. The name "Agent" marks
 * the agent itself and any other name marks a module. The Windows service name is derived from the
 * type and version through static GetServiceName overloads, which callers can also use without
 * creating an instance.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Ralnovex.Agent.Framework.Modules
{
    [Serializable]
    [DebuggerDisplay("Name: {Name} Version: {Version} InstallDate: {InstallDate}")]
    public sealed class ServiceInstallation
    {
        internal const string AgentName = "Agent";
        private static readonly Version legacyAgentNameVersion = new Version(7, 7, 0, 0);

        public ServiceInstallation(string name, Version version, DateTime installDate, string installerPath, string installLocation)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (name.Length == 0) throw new ArgumentException("'name' is an empty string.");
            if (version == null) throw new ArgumentNullException("version");
            // DateTime.MinValue is rejected as a missing install date.
            if (installDate == DateTime.MinValue) throw new ArgumentOutOfRangeException("installDate", installDate, "installDate is DateTime.MinValue");
            if (installerPath == null) throw new ArgumentNullException("installerPath");
            if (installerPath.Length == 0) throw new ArgumentException("'installerPath' is an empty string.");
            if (installLocation == null) throw new ArgumentNullException("installLocation");
            if (installLocation.Length == 0) throw new ArgumentException("'installLocation' is an empty string.");

            Name = name;
            Version = version;
            InstallDate = installDate;
            InstallerPath = installerPath;
            InstallLocation = installLocation;
            // The comparison is ordinal and case-sensitive, so only exactly "Agent" yields the
            // Agent type.
            ServiceType = name == AgentName ? AgentServiceTypes.Agent : AgentServiceTypes.Module;
            ServiceName = ServiceType == AgentServiceTypes.Agent ? GetServiceName(Version) : GetServiceName(Name, Version);
        }

        public static string GetServiceName(Version version)
        {
            if (version == null)
                throw new ArgumentNullException("version");

            if (version < legacyAgentNameVersion)
                return string.Format(CultureInfo.InvariantCulture, "RalnovexAgentService{0}", version);

            return string.Format(CultureInfo.InvariantCulture, "HL.Agent.Service-{0}", version);
        }

        public static string GetServiceName(string name, Version version)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (name.Length == 0) throw new ArgumentException("'name' cannot be an empty string.", "name");
            if (version == null) throw new ArgumentNullException("version");

            return string.Format(CultureInfo.InvariantCulture, "HL.Agent.{0}-{1}", name, version);
        }

        public static string GetServiceName(ModuleName module)
        {
            if (module == null) throw new ArgumentNullException("module");
            return GetServiceName(module.Name, module.Version);
        }

        public DateTime InstallDate { get; private set; }
        public string InstallLocation { get; private set; }
        public string InstallerPath { get; private set; }
        public string Name { get; private set; }
        public string ServiceName { get; private set; }
        public AgentServiceTypes ServiceType { get; private set; }
        public Version Version { get; private set; }
    }
}

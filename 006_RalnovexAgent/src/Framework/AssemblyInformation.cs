/*
 * Reads version data from the assembly of whatever code reads these properties, because each
 * getter asks for its calling assembly rather than this one.
 */
using System;
using System.Reflection;

namespace Ralnovex.Agent.Framework
{
    public static class AssemblyInformation
    {
        public static Version AssemblyVersion => Assembly.GetCallingAssembly().GetName().Version;

        public static Version FileVersion
        {
            get
            {
                var assembly = Assembly.GetCallingAssembly();

                var fileVersionAttribute = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
                if (fileVersionAttribute == null)
                {
                    return new Version(0, 0, 0, 0);
                }

                return Version.Parse(fileVersionAttribute.Version);
            }
        }

        public static string InformationalVersion
        {
            get
            {
                var assembly = Assembly.GetCallingAssembly();

                var informationalVersionAttribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                if (informationalVersionAttribute == null)
                {
                    // A missing attribute gives an empty string, never null.
                    return string.Empty;
                }

                return informationalVersionAttribute.InformationalVersion;
            }
        }
    }
}

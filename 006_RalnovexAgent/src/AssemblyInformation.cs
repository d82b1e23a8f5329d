/*
 * Reports version data for whichever assembly calls each property, found through
 * Assembly.GetCallingAssembly, and returns fixed fallbacks when an attribute is absent.
 */
using System;
using System.Reflection;


namespace Ralnovex.Agent
{
    public static class AssemblyInformation
    {
        public static Version AssemblyVersion
        {
            get { return Assembly.GetCallingAssembly().GetName().Version; }
        }

        public static Version FileVersion
        {
            get
            {
                Assembly assembly = Assembly.GetCallingAssembly();
                AssemblyFileVersionAttribute fileVersionAttribute = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
                if (fileVersionAttribute == null)
                    return new Version(0, 0, 0, 0);

                return Version.Parse(fileVersionAttribute.Version);
            }
        }

        /// <summary>
        /// Returns the attribute text without parsing it, or an empty string when the assembly has
        /// no informational version attribute.
        /// </summary>
        public static string InformationalVersion
        {
            get
            {
                Assembly assembly = Assembly.GetCallingAssembly();
                AssemblyInformationalVersionAttribute informationalVersionAttribute = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
                if (informationalVersionAttribute == null)
                    return string.Empty;

                return informationalVersionAttribute.InformationalVersion;
            }
        }
    }
}

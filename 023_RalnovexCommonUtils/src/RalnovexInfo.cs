/*
 * Exposes the file version of the executing assembly. The version is read once from its
 * AssemblyFileVersionAttribute and cached, and Version parses that cached string on first use.
 */
using System;
using System.Reflection;

namespace Ralnovex.Common.Utils
{
    public static class RalnovexInfo
    {
        private static Version version;

        public static Version Version => version ?? (version = new Version(VersionString));

        private static string versionString;
        public static string VersionString
        {
            get { return versionString ??
                (versionString = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyFileVersionAttribute>().Version);
            }
        }
    }
}

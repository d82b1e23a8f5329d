/*
 * Picks an assembly out of a sequence by simple name. The two methods differ in which version they
 * accept: one needs the exact version and the other takes the highest present. Both return false
 * and set the out value to null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace Ralnovex.Driver
{
    internal static class AssemblyExtensions
    {
        public static bool TryFindExactAssembly(this IEnumerable<Assembly> assemblies, AssemblyName assemblyName, out Assembly assembly)
        {
            assembly = assemblies.FirstOrDefault(loadedAssembly =>
            {
                var name = loadedAssembly.GetName();
                return name.Name == assemblyName.Name && name.Version == assemblyName.Version;
            });

            return assembly != default(Assembly);
        }

        public static bool TryFindLatestAssembly(this IEnumerable<Assembly> assemblies, AssemblyName assemblyName,
            out Assembly assembly)
        {
            // Names are compared case-sensitively and the requested version is ignored. The first
            // item of the descending order wins, so with versions 1.0 and 2.1 present the 2.1
            // assembly is returned.
            assembly = assemblies.Where(loadedAssembly => loadedAssembly.GetName().Name == assemblyName.Name)
                .OrderByDescending(loadedAssembly => loadedAssembly.GetName().Version).FirstOrDefault();

            return assembly != default(Assembly);
        }
    }
}

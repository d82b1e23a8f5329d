/*
 * Obtains assemblies from the runtime and wraps each one in an AssemblyAdapter. GetEntryAssembly
 * is the one member that can return null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

// ReSharper disable once CheckNamespace
namespace Ralnovex.Common.Utils.Adapters.Reflection
{
    [ExcludeFromCodeCoverage]
    public sealed class AssemblyFactory : IAssemblyFactory
    {
        public IAssembly GetEntryAssembly()
        {
            var assembly = Assembly.GetEntryAssembly();

            // The runtime may report no entry assembly. This returns null instead of passing null
            // to AssemblyAdapter, whose constructor would throw.
            if (assembly == null)
            {
                return null;
            }

            return new AssemblyAdapter(assembly);
        }

        public IAssembly GetExecutingAssembly()
        {
            // Uses GetCallingAssembly, so the result is the assembly of the code that called this
            // method, not this library's own assembly.
            var assembly = Assembly.GetCallingAssembly();
            return new AssemblyAdapter(assembly);
        }

        public IAssembly LoadFrom(string assemblyFile)
        {
            var assembly = Assembly.LoadFrom(assemblyFile);
            return new AssemblyAdapter(assembly);
        }

        public IAssembly ReflectionOnlyLoadFrom(string assemblyFile)
        {
            var assembly = Assembly.ReflectionOnlyLoadFrom(assemblyFile);
            return new AssemblyAdapter(assembly);
        }
    }
}

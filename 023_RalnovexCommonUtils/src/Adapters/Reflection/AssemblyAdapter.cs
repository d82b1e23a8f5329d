/*
 * Wraps a System.Reflection.Assembly behind IAssembly and forwards location, name and type lookup
 * to it, so callers can work with an assembly through the interface.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

// ReSharper disable once CheckNamespace
namespace Ralnovex.Common.Utils.Adapters.Reflection
{
    [ExcludeFromCodeCoverage]
    public sealed class AssemblyAdapter : IAssembly
    {
        private readonly Assembly assembly;

        public AssemblyAdapter(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            this.assembly = assembly;
        }

        public string Location => assembly.Location;

        public AssemblyName GetName()
        {
            return assembly.GetName();
        }

        /// <summary>
        /// Both flags go straight to Assembly.GetType. With throwOnError false, a missing type
        /// gives null instead of an exception.
        /// </summary>
        public Type GetType(string name, bool throwOnError, bool ignoreCase)
        {
            return assembly.GetType(name, throwOnError, ignoreCase);
        }
    }
}

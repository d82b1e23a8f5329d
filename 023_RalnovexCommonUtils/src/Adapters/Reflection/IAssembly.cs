/*
 * Describes an assembly by its file location and name, and looks up a type in it by name, with
 * options for case and for throwing.
 */
using System;

using System.Reflection;

namespace Ralnovex.Common.Utils.Adapters.Reflection
{
    public interface IAssembly
    {
        string Location { get; }

        AssemblyName GetName();

        Type GetType(string name, bool throwOnError, bool ignoreCase);
    }
}

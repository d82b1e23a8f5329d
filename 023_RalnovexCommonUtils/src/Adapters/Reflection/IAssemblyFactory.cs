/*
 * Obtains IAssembly instances for the entry or executing assembly, or loads one from a file,
 * either normally or for reflection only.
 */
namespace Ralnovex.Common.Utils.Adapters.Reflection
{
    public interface IAssemblyFactory
    {
        IAssembly GetEntryAssembly();

        IAssembly GetExecutingAssembly();

        IAssembly LoadFrom(string assemblyFile);

        IAssembly ReflectionOnlyLoadFrom(string assemblyFile);

    }
}

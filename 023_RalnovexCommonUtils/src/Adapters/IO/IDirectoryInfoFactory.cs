/*
 * Creates an IDirectoryInfo for a given path string.
 */
namespace Ralnovex.Common.Utils.Adapters.IO
{
    public interface IDirectoryInfoFactory
    {
        IDirectoryInfo Create(string path);
    }
}

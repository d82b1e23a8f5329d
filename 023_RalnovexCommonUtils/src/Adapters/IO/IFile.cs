/*
 * Reads the whole content of the file at a path as one string.
 */
namespace Ralnovex.Common.Utils.Adapters.IO
{
    public interface IFile
    {
        string ReadAllText(string path);
    }
}

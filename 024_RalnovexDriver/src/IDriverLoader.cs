/*
 * Loads drivers, with or without subfolders, from a given path or without one.
 */
namespace Ralnovex.Driver
{
    public interface IDriverLoader
    {
        void Load(bool includeSubfolders);

        void Load(string path, bool includeSubfolders);
    }
}

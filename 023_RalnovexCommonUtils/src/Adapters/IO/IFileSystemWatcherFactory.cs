/*
 * Creates a watcher for a path, optionally narrowed by a filter string.
 */
namespace Ralnovex.Common.Utils.Adapters.IO
{
    public interface IFileSystemWatcherFactory
    {
        IFileSystemWatcher Create(string path);

        IFileSystemWatcher Create(string path, string filter);
    }
}

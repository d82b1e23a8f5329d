/*
 * Creates watchers on a directory with a name filter; the one-argument overload uses "*.*", which
 * matches all files.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    [ExcludeFromCodeCoverage]
    public sealed class FileSystemWatcherFactory : IFileSystemWatcherFactory
    {
        public IFileSystemWatcher Create(string path)
        {
            return Create(path, "*.*");
        }

        public IFileSystemWatcher Create(string path, string filter)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            // Returned with EnableRaisingEvents false, so the caller turns it on after
            // subscribing.
            var fileSystemWatcher = new FileSystemWatcher(path, filter);
            return new FileSystemWatcherAdapter(fileSystemWatcher);
        }
    }
}

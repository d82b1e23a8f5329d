/*
 * Wraps a FileSystemWatcher behind IFileSystemWatcher. Adding and removing event handlers goes
 * straight to the watcher, so handlers receive the FileSystemWatcher itself as sender, not this
 * adapter. Deriving from MarshalByRefObject lets the adapter be used by reference across
 * application domains.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    [ExcludeFromCodeCoverage]
    internal sealed class FileSystemWatcherAdapter : MarshalByRefObject, IFileSystemWatcher
    {
        /// <summary>
        /// Owned: Dispose disposes it, which stops its notifications.
        /// </summary>
        private readonly FileSystemWatcher fileSystemWatcher;

        public FileSystemWatcherAdapter(FileSystemWatcher fileSystemWatcher)
        {
            if (fileSystemWatcher == null)
            {
                throw new ArgumentNullException(nameof(fileSystemWatcher));
            }

            this.fileSystemWatcher = fileSystemWatcher;
        }

        #region IFileSystemWatcher Members

        public event FileSystemEventHandler Changed
        {
            add => fileSystemWatcher.Changed += value;
            remove => fileSystemWatcher.Changed -= value;
        }

        public event FileSystemEventHandler Created
        {
            add => fileSystemWatcher.Created += value;
            remove => fileSystemWatcher.Created -= value;
        }

        public event FileSystemEventHandler Deleted
        {
            add => fileSystemWatcher.Deleted += value;
            remove => fileSystemWatcher.Deleted -= value;
        }

        public event EventHandler Disposed
        {
            add => fileSystemWatcher.Disposed += value;
            remove => fileSystemWatcher.Disposed -= value;
        }

        public event RenamedEventHandler Renamed
        {
            add => fileSystemWatcher.Renamed += value;
            remove => fileSystemWatcher.Renamed -= value;
        }

        /// <summary>
        /// Raised, for example, when the watcher's internal buffer overflows and changes are lost.
        /// </summary>
        public event ErrorEventHandler Error
        {
            add => fileSystemWatcher.Error += value;
            remove => fileSystemWatcher.Error -= value;
        }

        /// <summary>
        /// Must be true before any of the events above are raised; a new watcher starts with it
        /// false.
        /// </summary>
        public bool EnableRaisingEvents
        {
            get => fileSystemWatcher.EnableRaisingEvents;
            set => fileSystemWatcher.EnableRaisingEvents = value;
        }

        /// <summary>
        /// Comes from the Component base of FileSystemWatcher and is forwarded unchanged.
        /// </summary>
        public ISite Site
        {
            get => fileSystemWatcher.Site;
            set => fileSystemWatcher.Site = value;
        }

        public void Dispose()
        {
            fileSystemWatcher.Dispose();
        }

        #endregion
    }
}

/*
 * Describes a file-system watcher component with events for files that change, appear, disappear
 * or are renamed, and for watcher errors. EnableRaisingEvents switches delivery of these events on
 * or off.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    public interface IFileSystemWatcher : IComponent, IDisposable
    {
        event FileSystemEventHandler Changed;
        event FileSystemEventHandler Created;
        event FileSystemEventHandler Deleted;

        event RenamedEventHandler Renamed;

        event ErrorEventHandler Error;

        bool EnableRaisingEvents { get; set; }
    }
}

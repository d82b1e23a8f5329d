/*
 * Runs a caller-supplied action whenever a file matching the filter is created in the watched
 * folder. The FileSystemWatcher raises events from construction, but the Created handler is
 * attached only while AllowEvents is true. Callers must set CreatedFileInFolderEvent first and
 * then turn on AllowEvents, and can change the action again only after turning AllowEvents off.
 * One lock guards the action, the flag and handler attachment, and the event callback shares it.
 */
using System;
using System.IO;

namespace Ralnovex.Common.Utils
{
    public class FileFolderWatcher : IDisposable
    {
        private bool eventsAllowed;
        private FileSystemWatcher watcher;
        private readonly object syncLock = new object();
        private readonly FileSystemEventHandler OnFileCreated;
        private Action callAction;

        public FileFolderWatcher(string watchFolder, string fileFilter)
        {
            OnFileCreated = new FileSystemEventHandler(OnCreated);
            watcher = new FileSystemWatcher(watchFolder, fileFilter) { EnableRaisingEvents = true };
        }

        public Action CreatedFileInFolderEvent
        {
            get {
                return callAction;
            }
            set {
                if (value == callAction)
                {
                    return;
                }
                if (AllowEvents)
                {
                    throw new ArgumentException("Cannot change file Created Event Action whilst active! Set AllowEvents to false first.");
                }
                lock (syncLock)
                {
                    callAction = value;
                }
            }
        }

        public bool AllowEvents
        {
            get { return eventsAllowed; }
            set
            {
                if (value == eventsAllowed)
                {
                    return;
                }
                // The check runs in both directions, so even turning events off throws while no
                // action is set.
                if (CreatedFileInFolderEvent == null)
                {
                    throw new ArgumentException("No process method set to be called in response to file created events via CreatedFileInFolderEvent property!");
                }
                lock (syncLock)
                {
                    // Handler attachment and the flag change together under the lock, so OnCreated
                    // always sees the flag in step with the handler.
                    LinkCreatedEventHandler(value);
                    eventsAllowed = value;
                }
            }
        }

        public void Dispose()
        {
            // When events are already off, the setter returns before the action check, so Dispose
            // works even with no action set.
            AllowEvents = false;
            lock (syncLock)
            {
                // A second Dispose finds watcher null and does nothing more.
                if (watcher != null)
                {
                    watcher.EnableRaisingEvents = false;
                    LinkCreatedEventHandler(false);
                    watcher.Dispose();
                    watcher = null;
                    GC.SuppressFinalize(this);
                }
            }
        }

        private void LinkCreatedEventHandler(bool link)
        {
            if (link)
                watcher.Created += OnFileCreated;
            else
                watcher.Created -= OnFileCreated;
        }

        private void OnCreated(object source, FileSystemEventArgs e)
        {
            Action action = null;
            lock (syncLock)
            {
                if (eventsAllowed)
                    action = callAction;
            }
            // The action is copied under the lock but invoked outside it, so a slow action does
            // not block the property setters.
            if (action != null)
                action();
        }
    }
}

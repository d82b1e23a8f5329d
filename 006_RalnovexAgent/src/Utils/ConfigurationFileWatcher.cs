/*
 * Watches one configuration file. It raises Changed when the file's write time moves, and Deleted
 * when a file it had seen goes away. Open starts a loop that builds a file-system watcher and
 * retries every 3 seconds until that works. Each watcher it builds gets its own 10-second poll
 * loop, which catches missed changes and rebuilds the watcher if the folder disappears.
 * watcherLock guards all state, and stale watchers and loops are recognised by comparing them with
 * the current watcher reference.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

using Ralnovex.Common.Utils.Adapters.IO;


namespace Ralnovex.Agent.Utils
{
    public sealed class ConfigurationFileWatcher : IDisposable, IConfigurationFileWatcher
    {
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly IConfigurationFileInfo configurationFileInfo;
        private readonly object watcherLock;
        private readonly IFileSystemWatcherFactory watcherFactory;
        /// <summary>
        /// Holds the last write time reported, or null when no file is known. Deleted is raised
        /// only after a file was seen, and Changed only when the time differs from this value.
        /// </summary>
        private DateTime? lastWriteTimeUtc;
        private bool opened;
        private bool closed;
        private IFileSystemWatcher watcher;

        public event EventHandler Changed;
        public event EventHandler Deleted;


        public ConfigurationFileWatcher(IFileSystemWatcherFactory watcherFactory, IConfigurationFileInfo configurationFileInfo)
        {
            if (configurationFileInfo == null)
                throw new ArgumentNullException("configurationFileInfo");
            this.configurationFileInfo = configurationFileInfo;
            this.watcherLock = new object();

            if (watcherFactory == null)
                throw new ArgumentNullException("watcherFactory");
            this.watcherFactory = watcherFactory;

            cancellationTokenSource = new CancellationTokenSource();
        }

        public string Path
        {
            get { return configurationFileInfo.FileInfo.FullName; }
        }


        /// <summary>
        /// Task.Run only schedules the loop, so holding the lock here does not block it. The
        /// returned task finishes once the first watcher is set up, or ends as cancelled if Close
        /// comes first.
        /// </summary>
        public Task Open()
        {
            lock (watcherLock)
            {
                if (closed)
                    throw new ObjectDisposedException(GetType().Name);
                if (opened)
                    throw new InvalidOperationException("Already opened.");
                
                opened = true;
                return RestartWatcher();
            }
        }

        /// <summary>
        /// Repeated calls do nothing. The token is cancelled before teardown so that any loop
        /// waking afterwards stops. The source is then disposed, which is why RestartWatcher is
        /// reached only after an IsOpenAndWatcher check.
        /// </summary>
        public void Close()
        {
            lock (watcherLock)
            {
                if (closed)
                    return;

                closed = true;
                cancellationTokenSource.Cancel();
                TearDownWatcher();
                cancellationTokenSource.Dispose();
            }
        }


        private void OnChanged()
        {
            OnChanged(configurationFileInfo.GetLastWriteTimeUtc());
        }

        /// <summary>
        /// Example: with no time recorded, a file written at T1 raises Changed. A later check still
        /// at T1 raises nothing, and a rewrite at T2 raises Changed again. A null time means the
        /// file is gone.
        /// </summary>
        private void OnChanged(DateTime? writeTimeUtc)
        {
            if (!writeTimeUtc.HasValue)
            {
                OnDeleted();
                return;
            }

            if (lastWriteTimeUtc != writeTimeUtc)
            {
                lastWriteTimeUtc = writeTimeUtc;
                EventHandler handler = Changed;
                if (handler != null)
                {
                    // Handler exceptions are dropped so they never escape into watcher callbacks
                    // or the loops. If one subscriber throws, the subscribers after it in the
                    // delegate list do not run.
                    try
                    {
                        handler(this, EventArgs.Empty);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
        }

        private void OnDeleted()
        {
            if (lastWriteTimeUtc.HasValue)
            {
                lastWriteTimeUtc = null;
                EventHandler handler = Deleted;
                if (handler != null)
                {
                    try
                    {
                        handler(this, EventArgs.Empty);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
        }


        private Task RestartWatcher()
        {
            // The token is read now, while the caller holds the lock, so the task never touches
            // the source after Close has disposed it.
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            return Task.Run(() => RestartWatcherAsync(cancellationToken), cancellationToken);
        }

        private async Task RestartWatcherAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                lock (watcherLock)
                {
                    // Checked again under the lock, outside the try, so that a Close which won the
                    // race stops setup and the retry catch cannot swallow the cancellation.
                    cancellationToken.ThrowIfCancellationRequested();

                    try
                    {
                        TearDownWatcher();
                        SetupWatcher();

                        StartPollingFileSystemChanges(watcher, cancellationToken);

                        // Reads the write time straight away to record the initial state; a file
                        // present at start raises Changed once.
                        OnChanged();
                        break;
                    }
                    catch (Exception)
                    {
                        // Any setup failure drops the partly built watcher, and the loop tries
                        // again after the 3-second delay.
                        TearDownWatcher();
                    }
                }

                await Task.Delay(TimeSpan.FromSeconds(3), cancellationToken);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        private void StartPollingFileSystemChanges(IFileSystemWatcher fsWatcher, CancellationToken cancellationToken)
        {
            Task.Run(() => PollFileSystemChangesAsync(fsWatcher, cancellationToken), cancellationToken);
        }

        private async Task PollFileSystemChangesAsync(IFileSystemWatcher fsWatcher, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                lock (watcherLock)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Stops when the watcher is closed, or when a restart has replaced the watcher
                    // this loop was started for. This way only the current watcher's loop keeps
                    // polling.
                    if (!IsOpenAndWatcher(fsWatcher))
                        break;

                    // A vanished folder raises Deleted and schedules a new watcher. This loop then
                    // exits, because the new watcher starts a poll loop of its own.
                    if (!configurationFileInfo.DirectoryExists())
                    {
                        OnDeleted();
                        RestartWatcher();
                        break;
                    }

                    OnChanged();
                }

                await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }


        private void SetupWatcher()
        {
            // Assigned before subscribing, so if a later step throws, the catch's TearDownWatcher
            // still finds the watcher and disposes it. Events are enabled last, once every handler
            // is attached.
            watcher = watcherFactory.Create(configurationFileInfo.FileInfo.DirectoryName, configurationFileInfo.FileInfo.Name);

            watcher.Changed += OnWatcherChanged;
            watcher.Created += OnWatcherChanged;
            watcher.Renamed += OnWatcherRenamed;
            watcher.Deleted += OnWatcherDeleted;

            watcher.Error += OnWatcherError;
            watcher.EnableRaisingEvents = true;
        }

        private void TearDownWatcher()
        {
            IFileSystemWatcher fsWatcher = watcher;
            if (fsWatcher == null)
                return;

            // Events are disabled before unsubscribing. Errors are ignored, and the finally block
            // always disposes the watcher and clears the field.
            try
            {
                fsWatcher.EnableRaisingEvents = false;
                fsWatcher.Changed -= OnWatcherChanged;
                fsWatcher.Created -= OnWatcherChanged;
                fsWatcher.Renamed -= OnWatcherRenamed;
                fsWatcher.Deleted -= OnWatcherDeleted;
                fsWatcher.Error -= OnWatcherError;
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                fsWatcher.Dispose();
                watcher = null;
            }
        }


        private void OnWatcherError(object sender, ErrorEventArgs e)
        {
            lock (watcherLock)
            {
                if (IsOpenAndWatcher(sender))
                {
                    // Any error from the current watcher rebuilds it from scratch through the
                    // retry loop.
                    RestartWatcher();
                }
            }
        }

        private void OnWatcherRenamed(object sender, RenamedEventArgs e)
        {
            lock (watcherLock)
            {
                if (IsOpenAndWatcher(sender))
                {
                    // Renaming the file away counts as deletion, and renaming another file onto
                    // the name counts as a change. A rename that only changes case matches OldName
                    // first, so it raises Deleted, and the next poll raises Changed.
                    if (IsConfigurationFileName(e.OldName))
                    {
                        OnDeleted();
                    }
                    else if (IsConfigurationFileName(e.Name))
                    {
                        OnChanged();
                    }
                }
            }
        }

        private void OnWatcherDeleted(object sender, FileSystemEventArgs e)
        {
            lock (watcherLock)
            {
                if (IsOpenAndWatcher(sender))
                {
                    if (IsConfigurationFileName(e.Name))
                    {
                        OnDeleted();
                    }
                }
            }
        }

        /// <summary>
        /// Both Changed and Created notifications arrive here. OnChanged compares timestamps, so
        /// several notifications for one write raise Changed only once.
        /// </summary>
        private void OnWatcherChanged(object sender, FileSystemEventArgs e)
        {
            lock (watcherLock)
            {
                if (IsOpenAndWatcher(sender))
                {
                    if (IsConfigurationFileName(e.Name))
                    {
                        OnChanged();
                    }
                }
            }
        }


        // Must be called in locked context
        private bool IsOpenAndWatcher(object sender)
        {
            // Events from a watcher that has been torn down can still arrive; the reference check
            // ignores them.
            return !closed && watcher != null && Object.ReferenceEquals(watcher, sender);
        }

        // Must be called in locked context
        private bool IsConfigurationFileName(string name)
        {
            return StringComparer.OrdinalIgnoreCase.Equals(name, configurationFileInfo.FileInfo.Name);
        }

        public void Dispose()
        {
            Close();
        }
    }
}

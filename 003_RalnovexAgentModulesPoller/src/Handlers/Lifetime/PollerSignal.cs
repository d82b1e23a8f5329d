using System;
using System.Threading;

namespace Ralnovex.Agent.Modules.Poller.Handlers.Lifetime
{
    /// <summary>
    /// Represents a poller process in a shutdown signal state.
    /// </summary>
    internal sealed class PollerSignal : IDisposable
    {
        private readonly Mutex mutex;
        private readonly Thread thread;
        private readonly ManualResetEvent trigger;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="PollerSignal"/> class.
        /// </summary>
        /// <param name="name"></param>
        public PollerSignal(string name)
        {
            this.trigger = new ManualResetEvent(false);

            bool createdNew;
            // The mutex is not taken here. The worker thread takes it, because a mutex must be
            // released by the thread that owns it.
            this.mutex = new Mutex(false, name, out createdNew);

            // An existing mutex of this name means another holder exists, so this signal could not
            // control it.
            if (!createdNew)
                throw new InvalidOperationException("The mutex already exists: " + name);

            // A background thread, so it never keeps the process alive.
            this.thread = new Thread(this.Start) { IsBackground = true };
            this.thread.Start();
        }

        /// <summary>
        /// Releases resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                // Signal joins the thread, so the mutex is released before its handle is disposed.
                this.Signal();

                this.trigger?.Dispose();
                this.mutex?.Dispose();

                this.disposed = true;
            }
        }

        private void Signal()
        {
            this.trigger.Set();
            this.thread.Join();
        }

        private void Start()
        {
            // Holds the mutex until Dispose sets the trigger. If the trigger is already set, the
            // mutex is released at once.
            this.mutex.WaitOne();
            this.trigger.WaitOne();
            this.mutex.ReleaseMutex();
        }
    }
}

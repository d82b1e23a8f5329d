/*
 * Base for long-running components whose work is a subclass's RunAsync. The constructor wraps that
 * work in a Task but does not start it, so a caller must start Task itself. When every failure
 * inside is a cancellation tied to this component's token, the Task ends as cancelled rather than
 * faulted.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework
{
    public abstract class ComponentTask : IComponentTask, IDisposable
    {
        private bool disposed;

        protected ComponentTask(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
            // The token is also passed to the Task constructor, so a token cancelled before Start
            // keeps the body from running at all.
            Task = new Task(
                () =>
                {
                    try
                    {
                        RunAsync().Wait();
                    }
                    catch (AggregateException exception)
                    {
                        if (exception.Flatten().InnerExceptions.All(IsOperationCancelled))
                        {
                            // When the token is signalled, this throws an
                            // OperationCanceledException carrying it, which marks the Task
                            // Canceled. If the token is not signalled, this does nothing and the
                            // AggregateException is rethrown below.
                            CancellationToken.ThrowIfCancellationRequested();
                        }

                        throw;
                    }
                }, cancellationToken, TaskCreationOptions.LongRunning);
        }

        protected abstract Task RunAsync();

        private bool IsOperationCancelled(Exception exception)
        {
            OperationCanceledException operationCancelledException = exception as OperationCanceledException;
            // A cancellation raised for some other token does not count, so the Task ends as
            // faulted.
            return operationCancelledException != null && operationCancelledException.CancellationToken == CancellationToken;
        }

        public CancellationToken CancellationToken { get; }

        public bool IsCancellationRequested => CancellationToken.IsCancellationRequested;

        public Task Task { get; }

        protected void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by the <see cref="ComponentTask"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by the <see cref="ComponentTask"/>.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;

                if (disposing)
                {
                    // Disposing a Task that has not completed throws, so a running or
                    // never-started Task is left undisposed.
                    if (Task.IsCompleted)
                    {
                        Task.Dispose();
                    }
                }
            }
        }
        #endregion
    }
}

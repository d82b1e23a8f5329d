/*
 * Implements an awaitable manual-reset event on top of a TaskCompletionSource. Waiters receive the
 * current task, Set completes it, and Reset swaps in a fresh incomplete source only if the current
 * one is already complete. Continuations run asynchronously, so code awaiting the event does not
 * run inside Set's lock. The cancellable wait races the event's task against a task that is
 * cancelled by the token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Tasks
{
    internal sealed class AsyncManualResetEvent
    {
        readonly object mutex;
        TaskCompletionSource<object> tcs;

        public AsyncManualResetEvent()
            : this(false)
        {
        }

        public AsyncManualResetEvent(bool set)
        {
            mutex = new object();
            // RunContinuationsAsynchronously keeps awaiting code from running synchronously on the
            // thread that calls Set.
            tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

            if (set)
                tcs.TrySetResult(null);
        }

        public Task WaitAsync()
        {
            lock (mutex)
            {
                return tcs.Task;
            }
        }

        public Task WaitAsync(CancellationToken cancellationToken)
        {
            var task = WaitAsync();
            // If the event is already set, the completed task is returned and no cancellation
            // registration is made.
            return task.IsCompleted ? task : WithCancellationAsync(task, cancellationToken);
        }

        public void Set()
        {
            lock (mutex)
            {
                tcs.TrySetResult(null);
            }
        }

        public void Reset()
        {
            lock (mutex)
            {
                // Resetting an unset event keeps the same source, so tasks that callers already
                // hold keep waiting for the next Set.
                if (tcs.Task.IsCompleted)
                    tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        /// <summary>
        /// Returns the task itself when the token can never cancel, an already cancelled task when
        /// cancellation was already requested, and otherwise a task that races the two.
        /// </summary>
        public static Task WithCancellationAsync(Task task, CancellationToken cancellationToken)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));
            if (!cancellationToken.CanBeCanceled)
                return task;
            if (cancellationToken.IsCancellationRequested)
                return Task.FromCanceled(cancellationToken);
            return WaitAnyAsync(task, cancellationToken);
        }

        private static async Task WaitAnyAsync(Task task, CancellationToken cancellationToken)
        {
            using (var cancelTaskSource = new CancellationTokenTaskSource<object>(cancellationToken))
            {
                // The outer await gives whichever task finished first, and the inner await
                // rethrows its cancellation or completes normally. A cancelled wait only abandons
                // the wait; the event's task stays pending.
                await (await Task.WhenAny(task, cancelTaskSource.Task).ConfigureAwait(false)).ConfigureAwait(false);
            }
        }

        sealed class CancellationTokenTaskSource<T> : IDisposable
        {
            readonly IDisposable registration;

            public CancellationTokenTaskSource(CancellationToken cancellationToken)
            {
                // With an already cancelled token, no registration is made, so registration stays
                // null and Dispose skips it.
                if (cancellationToken.IsCancellationRequested)
                {
                    Task = System.Threading.Tasks.Task.FromCanceled<T>(cancellationToken);
                }
                else
                {
                    var tcs = new TaskCompletionSource<T>();
                    // The registration is disposed after the race, which detaches the callback
                    // once the wait ends either way.
                    registration = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken), false);
                    Task = tcs.Task;
                }
            }

            public Task<T> Task { get; }

            public void Dispose()
            {
                registration?.Dispose();
            }
        }
    }
}

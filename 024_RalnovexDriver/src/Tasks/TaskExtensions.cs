/*
 * Lets a caller stop waiting for a task when a token is cancelled. It throws
 * OperationCanceledException while the underlying task keeps running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Tasks
{
    public static class TaskExtensions
    {
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                // When the token fires first, the signal task wins the race and the wait ends with
                // a cancellation exception.
                if (task != await Task.WhenAny(task, tcs.Task).ConfigureAwait(false))
                    throw new OperationCanceledException(cancellationToken);
            }
            // Awaiting the finished task returns its result or rethrows its exception.
            return await task;
        }
    }
}

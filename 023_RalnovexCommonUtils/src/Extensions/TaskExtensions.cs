/*
 * Lets a caller stop waiting for a task when a token is cancelled. The task itself keeps running;
 * only the wait ends, with OperationCanceledException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Common.Utils.Extensions
{
    public static class TaskExtensions
    {
        public static async Task WithCancellation(this Task task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Cancelling the token completes tcs, which then wins the WhenAny race. The
            // registration is disposed once the race is over.
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
            {
                if (task != await Task.WhenAny(task, tcs.Task).ConfigureAwait(false))
                    throw new OperationCanceledException(cancellationToken);
            }
            // The task has finished by now, so awaiting it rethrows its own exception or
            // cancellation.
            await task;
        }

        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            await ((Task)task).WithCancellation(cancellationToken).ConfigureAwait(false);
            return await task;
        }
    }
}

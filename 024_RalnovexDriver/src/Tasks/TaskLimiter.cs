/*
 * Runs an asynchronous action for each item with at most maxTasks running at once. A semaphore is
 * taken before each action starts and released when it ends. Exceptions from actions are logged
 * and swallowed. Cancellation stops new items from starting, but the actions already started are
 * awaited before the cancellation propagates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Ralnovex.Driver.Tasks
{
    public static class TaskLimiter
    {
        public static async Task RunAsync<T>(IEnumerable<T> items, int maxTasks, Func<T, CancellationToken, Task> action,
            CancellationToken cancellationToken, ILog log = null)
        {
            using (var semaphore = new SemaphoreSlim(maxTasks))
            {
                var tasks = new List<Task>();

                try
                {
                    foreach (var item in items)
                    {
                        // The loop blocks here while maxTasks actions are running. With maxTasks
                        // 0, this waits until the token is cancelled.
                        await semaphore.WaitAsync(cancellationToken);

                        var task = RunTaskAsync(item, action, semaphore, cancellationToken, log);
                        tasks.Add(task);
                    }
                }
                finally
                {
                    // Runs even after cancellation or an enumeration error, so the semaphore is
                    // not disposed while running actions still need to release it.
                    await Task.WhenAll(tasks);
                }
            }
        }

        static async Task RunTaskAsync<T>(T item, Func<T, CancellationToken, Task> action, SemaphoreSlim semaphore,
            CancellationToken cancellationToken, ILog log)
        {
            try
            {
                await action(item, cancellationToken);
            }
            catch (Exception e)
            {
                // Every exception is swallowed here, including cancellation raised by the action.
                // With no logger, failures leave no trace.
                log?.Info("Error running task: ", e);
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}

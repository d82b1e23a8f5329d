namespace Ralnovex.Common.Utils.Policy
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// <para>
    /// Not all exceptions are fatal showstoppers that prevent an application from running. Sometimes an operation may fail
    /// due to a transient exception that soon corrects itself. In the cloud such exceptions are quite common as resources
    /// are shared and network connections may be disconnected without notice. When such transient exceptions occur,
    /// rather than failing right away, it may be a better strategy to retry the operation a few times.
    /// </para>
    /// <para>
    /// Often a failed operation needs a little while to recuperate and waiting too long between retries may show signs of
    /// latency. This strategy keeps trying to execute the operation by having a fixed time interval between retries.
    /// </para>
    /// </summary>
    public sealed class LinearBackoffStrategy : IBackoffStrategy
    {
        /// <summary>
        /// Backoff in fixed unit time intervals 
        /// </summary>
        private readonly TimeSpan interval;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearBackoffStrategy"/> class with the specified backoff interval.
        /// </summary>
        /// <param name="interval">The interval.</param>
        public LinearBackoffStrategy(TimeSpan interval)
        {
            this.interval = interval;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearBackoffStrategy"/> class with the specified backoff interval in milliseconds.
        /// </summary>
        /// <param name="milliseconds">The interval in milliseconds.</param>
        public LinearBackoffStrategy(int milliseconds)
            : this(TimeSpan.FromMilliseconds(milliseconds))
        {
        }

        /// <summary>
        /// Creates an instance of an <see cref="IBackoffStrategy"/>.
        /// </summary>
        /// <returns>An instance of an <see cref="IBackoffStrategy"/>.</returns>
        public IBackoffStrategy Create()
        {
            // The same instance is handed to every Execute call because a fixed interval keeps no
            // per-run state, which is what lets sharing it across calls and threads work.
            return this;
        }

        /// <summary>
        /// Waits for a linear back off amount of time without backing off.
        /// </summary>
        public void Wait()
        {
            // Blocks the calling thread for the full interval; a zero interval returns almost at
            // once. A negative TimeSpan other than -1 ms makes Thread.Sleep throw.
            Thread.Sleep(this.interval);
        }

        /// <summary>
        /// Waits for a linear back off amount of time without backing off.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents waiting asynchronously for a linear backing off time.</returns>
        public Task WaitAsync(CancellationToken cancellationToken)
        {
            // Ends early as cancelled when the token fires, so an awaiting caller sees
            // TaskCanceledException instead of waiting out the interval.
            return Task.Delay(this.interval, cancellationToken);
        }
    }
}

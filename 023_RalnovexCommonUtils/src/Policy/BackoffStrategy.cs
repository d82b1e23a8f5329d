namespace Ralnovex.Common.Utils.Policy
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Expresses a strategy for backing off retries.
    /// </summary>
    public abstract class BackoffStrategy
    {
        /// <summary>
        /// Creates a new instance of this backoff strategy.
        /// </summary>
        /// <returns>
        /// A new instance of this backoff strategy.</returns>
        public abstract BackoffStrategy Create();

        /// <summary>
        /// Blocks the calling thread until the next retry attempt may start.
        /// </summary>
        public abstract void Wait();

        /// <summary>
        /// Asynchronous form of Wait; observes the token so a pending delay can be cancelled.
        /// </summary>
        public abstract Task WaitAsync(CancellationToken cancellationToken);
    }
}

/*
 * Creates Task.Delay tasks that share one cancellation token. It makes both fixed delays and retry
 * delays that grow exponentially, with jitter drawn from a seeded Random.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Log4Net.HttpLogAppender.Factory
{
    internal class RetryDelayFactory : IRetryDelayFactory
    {
        private readonly Random random;
        private TimeSpan initialDelay;
        private CancellationToken cancelToken;

        public RetryDelayFactory(TimeSpan delaySeconds, int randomSeed, CancellationToken cancelToken)
        {
            if (delaySeconds == TimeSpan.Zero) throw new ArgumentException("Retry delay time must be greater than zero.", nameof(delaySeconds));
            random = new Random(randomSeed);
            initialDelay = delaySeconds;
            this.cancelToken = cancelToken;
        }

        public Task MakeRetryDelayTask(int attempt)
        {
            TimeSpan retryDelay = CreateRetryDelayTime(attempt);
            // Cancelling the token moves the delay task to the Canceled state, so awaiting it
            // throws TaskCanceledException.
            Task returnItem = Task.Delay(retryDelay, cancelToken);
            return returnItem;
        }

        public Task MakeCancellableDelayTask(TimeSpan delayTime)
        {
            Task returnItem = Task.Delay(delayTime, cancelToken);
            return returnItem;
        }

        private TimeSpan CreateRetryDelayTime(int attempt)
        {
            var incrementDelayMultiple = Math.Pow(2, attempt);
            var randomizationMultiple = (random.NextDouble() * 0.4) + 0.8;
            // The delay is initial × 2^attempt × factor, where factor lies in [0.8, 1.2) because
            // NextDouble returns a value in [0, 1). With a 2 second initial delay and attempt 3,
            // that is 2 × 8 = 16 s, jittered to between 12.8 and 19.2 s.
            var returnItem = TimeSpan.FromMilliseconds(initialDelay.TotalMilliseconds * incrementDelayMultiple * randomizationMultiple);
            return returnItem;
        }
    }
}

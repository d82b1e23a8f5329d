namespace Ralnovex.Common.Utils.Policy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Retries executing a function, waiting as specified by the a back off strategy, if the function
    /// returns an error that matches an error predicate.
    /// </summary>
    public sealed class RetryPolicy
    {
        /// <summary>
        /// Predicates matching errors that the function may return.
        /// </summary>
        private readonly IList<IExceptionPredicate> exceptionPredicates;

        /// <summary>
        /// A back-off strategy.
        /// </summary>
        private IBackoffStrategy backoff;

        /// <summary>
        /// The number of times to retry executing a function.
        /// </summary>
        private int retryTimes;

        /// <summary>
        /// Initializes a new instance of the <see cref="RetryPolicy"/> class.
        /// </summary>
        public RetryPolicy()
        {
            this.retryTimes = 0;
            this.backoff = null;
            this.exceptionPredicates = new List<IExceptionPredicate>();
        }

        /// <summary>
        /// Configures the policy to execute a function up to <paramref name="times"/> times, waiting between executions according to the
        /// backing off strategy of <paramref name="backoffStrategy"/>, retrying if the function correspondingly returns an error
        /// that matches the error policy.
        /// </summary>
        /// <param name="times">The number of times to run a function.</param>
        /// <param name="backoffStrategy">The back-off strategy.</param>
        /// <returns>This policy instance.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="backoffStrategy"/> is <see langword="null" />.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// If <paramref name="times"/> is negative.
        /// </exception>
        public RetryPolicy RetryAndWait(int times, IBackoffStrategy backoffStrategy)
        {
            if (times < 0)
            {
                // Zero is allowed and means a single attempt with no retries.
                throw new ArgumentOutOfRangeException("times", times, "maxAttempts must be >= 0");
            }

            if (backoffStrategy == null)
            {
                throw new ArgumentNullException("backoffStrategy");
            }

            this.retryTimes = times;
            // Calling this again replaces the earlier count and strategy rather than combining
            // them.
            this.backoff = backoffStrategy;

            return this;
        }

        /// <summary>
        /// Configures the policy to retry executing a function up to and wait between execution if the function returns an error
        /// of the concrete type <typeparamref name="T"/> and for which <paramref name="predicate"/> holds.
        /// </summary>
        /// <typeparam name="T">The type of the exception.</typeparam>
        /// <param name="predicate">The error predicate.</param>
        /// <returns>This policy instance.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="predicate"/> is <see langword="null" />.
        /// </exception>
        public RetryPolicy HandleException<T>(Func<T, bool> predicate)
            where T : Exception
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            ExceptionPredicate<T> exceptionPredicate = new ExceptionPredicate<T>(predicate);

            // Predicates accumulate over calls; a failure is retried if any one of them matches.
            this.exceptionPredicates.Add(exceptionPredicate);

            return this;
        }

        /// <summary>
        /// Configures the policy to retry executing a function up to and wait between execution if the function returns an error
        /// whose inner exception is of the concrete type <typeparamref name="T"/> and for which <paramref name="predicate"/> holds.
        /// </summary>
        /// <typeparam name="T">The type of the inner exception.</typeparam>
        /// <param name="predicate">The error predicate.</param>
        /// <returns>This policy instance.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="predicate"/> is <see langword="null" />.
        /// </exception>
        public RetryPolicy HandleInnerException<T>(Func<T, bool> predicate)
            where T : Exception
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            var exceptionPredicate = new InnerExceptionPredicate<T>(predicate);
            this.exceptionPredicates.Add(exceptionPredicate);

            return this;
        }

        /// <summary>
        /// Executes a function and retries executing the function according to the policy.
        /// </summary>
        /// <typeparam name="T">The return type of the function that will be executed.</typeparam>
        /// <param name="func">A function.</param>
        /// <returns>The value returned by the function.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="func"/> is <see langword="null" />.
        /// </exception>
        public T Execute<T>(Func<T> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException("func");
            }

            int attempts = 0;
            // Create is called once per Execute so a strategy can keep separate state for each
            // run. Without RetryAndWait, backoff is null and retries, if any, happen back to back.
            IBackoffStrategy instance = this.backoff?.Create();

            do
            {
                try
                {
                    T res = func();

                    return res;
                }
                catch (Exception ex)
                {
                    // attempts counts retries already done, so with retryTimes = 3 the function
                    // runs at most 4 times and the fourth failure is rethrown. With the default of
                    // 0 the first failure is always rethrown.
                    if (attempts == this.retryTimes)
                    {
                        // A bare throw keeps the original stack trace.
                        throw;
                    }

                    if (this.exceptionPredicates == null)
                    {
                        throw;
                    }

                    // With no registered predicates Any is false, so every error is rethrown even
                    // when retries remain.
                    if (!this.exceptionPredicates.Any(predicate => predicate.Matches(ex)))
                    {
                        throw;
                    }
                }

                if (instance != null)
                {
                    // Only the synchronous Wait is used, so Execute blocks its thread between
                    // attempts.
                    instance.Wait();
                }

                attempts++;
            }
            while (true);
        }
    }
}

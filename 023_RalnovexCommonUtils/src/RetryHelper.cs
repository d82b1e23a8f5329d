/*
 * Runs a function and retries it after any exception, sleeping a fixed number of milliseconds
 * between attempts. The overloads capture their arguments in a closure and reuse the same loop.
 */
using System;
using System.Threading;

namespace Ralnovex.Common.Utils
{
    public static class RetryHelper
    {
        public static TReturn RetryWrapper<TReturn>(Func<TReturn> func, int numRetries, int retryTimeout)
        {
            if (func == null)
            {
                throw new ArgumentNullException("func");
            }

            var result = default(TReturn);
            bool success = false;

            // Makes numRetries + 1 attempts in total. With numRetries 2, the first two failures
            // each sleep, and the third finds numRetries at 0 and rethrows. A numRetries of 0 or
            // less means a single attempt.
            do
            {
                try
                {
                    result = func();
                    success = true;
                }
                catch
                {
                    if (numRetries <= 0)
                    {
                        throw;
                    }

                    Thread.Sleep(retryTimeout);
                }
            } while (numRetries-- > 0 && !success);

            return result;
        }

        public static TReturn RetryWrapper<T, TReturn>(Func<T, TReturn> func, T param1, int numRetries, int retryTimeout)
        {
            return RetryWrapper(() => func(param1), numRetries, retryTimeout);
        }

        public static TReturn RetryWrapper<T, U, TReturn>(Func<T, U, TReturn> func, T param1, U param2, int numRetries, int retryTimeout)
        {
            return RetryWrapper(() => func(param1, param2), numRetries, retryTimeout);
        }
    }
}

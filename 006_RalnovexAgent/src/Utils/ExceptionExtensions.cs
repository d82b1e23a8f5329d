using System;
using System.Reflection;
using System.Threading;


namespace Ralnovex.Agent.Utils
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Tests whether the exception indicates program failure (and should should be 
        /// left uncaught). Please note that the following exception are considered fatal:
        /// * TypeInitializationException (including it's inner exceptions)
        /// * AggregateException (including all inner exceptions)
        /// * OutOfMemoryException excluding InsufficientMemoryException
        /// </summary>
        public static bool IsFatal(this Exception exception)
        {
            // Walks down through TypeInitializationException and TargetInvocationException
            // wrappers. For example, a TargetInvocationException wrapping an OutOfMemoryException
            // is fatal.
            while (exception != null)
            {
                // && binds tighter than ||, so the InsufficientMemoryException exclusion applies
                // only to the OutOfMemoryException test. InsufficientMemoryException derives from
                // OutOfMemoryException, which is why it must be excluded.
                if (exception is OutOfMemoryException &&
                    !(exception is InsufficientMemoryException) ||
                    exception is ThreadAbortException ||
                    exception is StackOverflowException)
                {
                    return true;
                }
                if (exception is TypeInitializationException ||
                    exception is TargetInvocationException)
                {
                    exception = exception.InnerException;
                    continue;
                }
                // Fatal if any inner exception is fatal, and recursion covers nested aggregates.
                // An aggregate with no fatal inner exceptions yields false.
                var aggregateException = exception as AggregateException;
                if (aggregateException != null)
                {
                    foreach (var ex in aggregateException.InnerExceptions)
                    {
                        if (ex.IsFatal())
                        {
                            return true;
                        }
                    }
                }
                break;
            }
            return false;
        }

        /// <summary>
        /// Is the passed in exception the result of a cancellation. Either through an OperationCanceledException, TaskCanceledException, or the cancellation token itself.
        /// </summary>
        public static bool IsCancelling(this CancellationToken cancellationToken, OperationCanceledException exception)
        {
            // The token must already be cancelled and the exception must carry that same token. An
            // exception from another token, or a null exception, yields false.
            return cancellationToken.IsCancellationRequested && exception != null && exception.CancellationToken == cancellationToken;
        }

        /// <summary>
        /// Is the passed in exception the one that resulted in the cancellation. Either through an OperationCanceledException, TaskCanceledException.
        /// </summary>
        public static bool IsCancellationRequested(this CancellationToken cancellationToken, Exception exception)
        {
            // Nothing counts as cancellation unless this token has been cancelled.
            if (cancellationToken.IsCancellationRequested)
                while (exception != null)
                {
                    var operationException = exception as OperationCanceledException;
                    if (operationException != null)
                    {
                        // The first OperationCanceledException reached decides the result, even if
                        // it carries a different token.
                        return (operationException.CancellationToken == cancellationToken);
                    }
                    if (exception is TypeInitializationException ||
                    exception is TargetInvocationException)
                    {
                        exception = exception.InnerException;
                        continue;
                    }
                    var aggregateException = exception as AggregateException;
                    if (aggregateException != null)
                    {
                        // The aggregate is replaced by the result of GetBaseException and tested
                        // again. An aggregate that is its own base is decided by its inner exceptions.
                        exception = aggregateException.GetBaseException();
                        if (exception == aggregateException)
                        {
                            foreach (var ex in aggregateException.InnerExceptions)
                            {
                                if (IsCancellationRequested(cancellationToken, ex))
                                {
                                    return true;
                                }
                            }
                            break;
                        }
                        continue;
                    }
                    break;
                }
            return false;
        }
    }
}

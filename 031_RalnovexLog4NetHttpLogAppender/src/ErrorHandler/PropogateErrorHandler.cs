/*
 * Error handler that turns every reported error into a thrown exception, so failures reach the
 * caller. The two overloads that take an exception throw an AggregateException wrapping it, and
 * the message-only overload throws a LogException.
 */
using log4net.Core;
using System;

namespace Ralnovex.Log4Net.HttpLogAppender.ErrorHandler
{
    internal class PropogateErrorHandler : IErrorHandler
    {
        public void Error(string message, Exception e, ErrorCode errorCode)
        {
            throw new AggregateException(message, e);
        }

        public void Error(string message, Exception e)
        {
            throw new AggregateException(message, e);
        }

        public void Error(string message)
        {
            throw new LogException("Error logging an event: " + message);
        }
    }
}

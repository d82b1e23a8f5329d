/*
 * Appender that forwards each event's rendered message and exception object to an IErrorHandler as
 * a write failure, using "Unknown Message" when the rendered message is null.
 */
using log4net.Appender;
using log4net.Core;
using System;

namespace Ralnovex.Log4Net.HttpLogAppender.InternalAppenders
{
    internal class InternalDefaultErrorAppender : AppenderSkeleton
    {
        private readonly IErrorHandler errorHandler;

        public InternalDefaultErrorAppender(IErrorHandler surrogate)
        {
            errorHandler = surrogate ?? throw new ArgumentNullException(nameof(surrogate));
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // Any exception from the handler is swallowed, including those from a handler that
            // throws on every call, so Append never throws back into log4net.
            try
            {
                string formedMsg = loggingEvent.RenderedMessage ?? "Unknown Message";
                errorHandler.Error(formedMsg, loggingEvent.ExceptionObject, ErrorCode.WriteFailure);
            }
            catch(Exception) { }
        }
    }
}

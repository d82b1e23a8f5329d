using System;
using log4net.Appender;
using log4net.Core;

namespace Ralnovex.Log4Net.HttpLogAppender.FileLogging
{
    internal class FileLogger : IFileLogger
    {
        private readonly IFileLoggerAppenderFactory fileLoggerFactory;
        private IAppender? fileLogger;

        public FileLogger(IFileLoggerAppenderFactory fileLoggerFactory)
        {
            this.fileLoggerFactory = fileLoggerFactory ?? throw new ArgumentNullException(nameof(fileLoggerFactory));
        }

        /// <summary>
        /// Method to wrap around the internal file appender used within the Http Log appender, allowing internal services to log down their own errors
        /// separately from the primary logging appender.
        /// </summary>
        /// <param name="loggingType">Class name</param>
        /// <param name="loggerName">Invocation method that triggered the log</param>
        /// <param name="level">Level of logging</param>
        /// <param name="loggingMessage">A human readable log message</param>
        /// <param name="ex">Optional exception inforamtion, defaulted to NULL</param>
        public void SendToFileLogger(Type loggingType, string loggerName, Level level, string loggingMessage, Exception? ex = null)
        {
            // The appender is resolved lazily on first use, so creating the rolling file is
            // deferred until an internal fault is logged.
            if (this.fileLogger == null)
            { 
                this.fileLogger = this.fileLoggerFactory.AppenderFileLogger;
            }

            try
            {
                // A null repository is passed because this event bypasses the hierarchy and goes
                // directly to a single appender.
                var loggingEvent = new LoggingEvent(
                    loggingType,
                    null, 
                    loggerName,
                    level,
                    loggingMessage,
                    ex);
                fileLogger.DoAppend(loggingEvent);
            }
            catch 
            {
                // do nothing on fault here
            }
        }
    }
}

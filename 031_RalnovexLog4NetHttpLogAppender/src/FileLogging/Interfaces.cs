/*
 * Contracts for the fallback file logging: one supplies an appender, and the other writes a
 * message with a level, a logger name and an optional exception.
 */
using log4net.Appender;
using log4net.Core;
using System;

namespace Ralnovex.Log4Net.HttpLogAppender.FileLogging
{
    public interface IFileLoggerAppenderFactory
    {
        IAppender AppenderFileLogger { get; }
    }

    public interface IFileLogger
    {
        void SendToFileLogger(Type loggingType, string loggerName, Level level, string loggingMessage, Exception ex=null);
    }
}

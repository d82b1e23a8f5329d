using System;
using Ralnovex.Log4Net.HttpLogAppender.InternalAppenders;
using log4net.Appender;
using log4net.Core;

namespace Ralnovex.Log4Net.HttpLogAppender.FileLogging
{
    /// <summary>
    /// Used to create the internal appender to deal with log4net Http Appender based logging. This is a rolling file appender.
    /// </summary>
    public class FileLoggerAppenderFactory : IFileLoggerAppenderFactory
    {
        private readonly AppenderFileLoggingConfig fileLoggerConfig;
        private readonly IErrorHandler errorHandler;
        private IAppender? fileLogger;

        public FileLoggerAppenderFactory(AppenderFileLoggingConfig fileConfig, IErrorHandler errorHandler)
        {
            this.errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
            this.fileLoggerConfig = fileConfig;
            this.fileLogger = null;
        }

        /// <summary>
        /// Method to get a Rolling File Appender set up, with understood defaults based on Log4Net
        /// </summary>
        public IAppender AppenderFileLogger
        {
            get
            { 
                // Locking on the shared error handler keeps concurrent first calls from creating
                // two appenders for the same file.
                lock (errorHandler)
                {
                    if (this.fileLogger == null)
                    {
                        // Without a file configuration, errors go to an internal appender that
                        // reports through the error handler.
                        if (fileLoggerConfig == null)
                        {
                            this.fileLogger = new InternalDefaultErrorAppender(errorHandler);
                        }
                        else
                        { 
                            this.fileLogger = ConfigureRollingFileAppender();
                        }
                    }
                }

                return this.fileLogger;
            }
        }

        /// <summary>
        /// based on the timing pattern determine the file pattern to use
        /// </summary>
        /// <returns>Appender to use for write file loggin</returns>
        private IAppender ConfigureRollingFileAppender()
        {
            var fileAppender = new RollingFileAppender
            {
                Name = fileLoggerConfig.Name,
                AppendToFile = fileLoggerConfig.AppendToFile,
                DatePattern = fileLoggerConfig.DatePattern,
                File = fileLoggerConfig.File,
                Layout = fileLoggerConfig.Layout,
                MaximumFileSize = fileLoggerConfig.MaximumFileSize,
                MaxSizeRollBackups = fileLoggerConfig.MaxSizeRollBackups,
                RollingStyle = fileLoggerConfig.RollingStyle,
                StaticLogFileName = fileLoggerConfig.StaticLogFileName,
                Threshold = fileLoggerConfig.Threshold,
                PreserveLogFileNameExtension = fileLoggerConfig.PreserveLogFileNameExtension
            };
            // Options must be activated before the first append, or RollingFileAppender does not
            // open its file with these settings.
            fileAppender.ActivateOptions();
            return fileAppender;
        }
    }
}

/*
 * Holds the settings for the rolling log file that the appender writes its own errors to.
 * FileLoggerAppenderFactory copies each value onto a RollingFileAppender and activates it. With no
 * config instance, the factory uses an internal default error appender instead.
 */
using log4net.Appender;
using log4net.Core;
using log4net.Layout;

namespace Ralnovex.Log4Net.HttpLogAppender.FileLogging
{
    public class AppenderFileLoggingConfig
    {
        public AppenderFileLoggingConfig() { }

        public string Name { get; set; }

        public Level Threshold { get; set; }

        public bool AppendToFile { get; set; }

        public string File { get; set; }

        public RollingFileAppender.RollingMode RollingStyle { get; set; }

        /// <summary>
        /// Kept as text and passed as is to RollingFileAppender.MaximumFileSize.
        /// </summary>
        public string MaximumFileSize { get; set; }

        public int MaxSizeRollBackups { get; set; }

        public bool PreserveLogFileNameExtension { get; set; }

        public bool StaticLogFileName { get; set; }

        public string DatePattern { get; set; }

        public ILayout Layout { get; set; }
    }
}

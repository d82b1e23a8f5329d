/*
 * Turns a queued batch of logging events into one AgentLogMessage. Each event is rendered to text
 * through the supplied delegate and appended, while the header fields come from the first event
 * that renders without error, plus machine and registry data read once at construction. An event
 * that throws is reported to the file logger as a warning and skipped, and the loop goes on with
 * the rest of the batch.
 */
using Ralnovex.Log4Net.HttpLogAppender.Dtos;
using log4net.Core;
using Ralnovex.Log4Net.HttpLogAppender.FileLogging;
using Ralnovex.Log4Net.HttpLogAppender.Dto;

namespace Ralnovex.Log4Net.HttpLogAppender.Factory
{
    public class AgentLogMessageFactory : IAgentLogMessageFactory
    {
        private readonly AgentRegistryReader.AgentRegistryData agentInfo;
        private readonly string machineName;
        private readonly IFileLogger fileLogger;
        private readonly System.Func<LoggingEvent, string> RenderLoggingEvent;

        public AgentLogMessageFactory(IFileLogger fLogger, IAgentRegistryReader regReader, System.Func<LoggingEvent, string> renderLogEvent)
        {
            fileLogger = fLogger ?? throw new System.ArgumentNullException(nameof(fLogger));
            if (regReader == null) throw new System.ArgumentNullException(nameof(regReader));
            RenderLoggingEvent = renderLogEvent ?? throw new System.ArgumentNullException(nameof(renderLogEvent));
            machineName = System.Environment.MachineName;
            // Registry data is read only here, so a later registry change takes effect only in a
            // newly built factory.
            agentInfo = regReader.GetAgentRegistryInfo();
        }

        public AgentLogMessage PackageLogMessages(QueueLogMessageContainer events)
        {
            string loggerName = string.Empty;
          
            // This stays null until an event renders, so an empty batch, or one where every event
            // throws, yields null.
            AgentLogMessage returnItem = null;
            foreach(LoggingEvent loggingEvent in events.LogEvents)
            {
                try
                {
                    loggerName = loggingEvent.LoggerName;
                    // Rendering happens before CreateLogMessage, so an event whose rendering
                    // throws never supplies the header timestamps, domain or user.
                    string loggingOut = RenderLoggingEvent.Invoke(loggingEvent);
                    if (returnItem == null)
                    {
                        returnItem = CreateLogMessage(loggingEvent);
                    }
                    returnItem.AddLogMessage(loggingOut);
                }
                catch(System.Exception e)
                {
                    // loggerName holds the name read from the failing event, or the previous
                    // event's name if reading LoggerName itself threw.
                    string msg = "Unexpected exception logged in {0} appender, method '{1}, of the {2}:- {3}!";
                    string loggingMsg = string.Format(msg, nameof(AppenderHttpContentFactory), nameof(PackageLogMessages), loggerName, loggingEvent);
                    fileLogger.SendToFileLogger(typeof(AppenderHttpContentFactory), loggerName, Level.Warn, loggingMsg, e);
                }
            }
            return returnItem;
        }

        private AgentLogMessage CreateLogMessage(LoggingEvent loggingEvent)
        {
            string eventLoggerName = loggingEvent.LoggerName;
            AgentLogMessage returnItem = new AgentLogMessage
            {
                MachineName = machineName,
                LoggerName = eventLoggerName,
                LocalTimeStamp = loggingEvent.TimeStamp,
                UtcTimeStamp = loggingEvent.TimeStampUtc,
                Domain = loggingEvent.Domain,
                HostName = agentInfo.RalnovexInstanceName,
                AgentName = agentInfo.AgentName,
                UserName = loggingEvent.UserName,
                DiscardedLogMessageCount = 0
            };
            return returnItem;
        }
    }
}

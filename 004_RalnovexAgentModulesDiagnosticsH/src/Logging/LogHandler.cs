/*
 * Serves three agent requests about logs: listing log file names, returning one log file's
 * content, and setting the log level in a module's log4net configuration files. Handle dispatches
 * on the envelope's content type to a handler that turns failures into the response's
 * ErrorMessage, and SendResponse posts the result back to the requester. Initialize starts a
 * background loop that periodically deletes week-old files from the agent log directory, and Wait
 * blocks on that loop, so Initialize must run before Wait. File lookups search a fixed list of
 * agent and poller log directories built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.ServiceModel;

using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.Routers;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Framework;
using Ralnovex.Agent.Modules.Diagnostics.Contracts;
using Ralnovex.Common.Utils.Threading;

using System.Threading;


namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Logging
{
    [KnownMessageType(typeof(LogListRequest))]
    [KnownMessageType(typeof(LogContentRequest))]
    [KnownMessageType(typeof(LogLevelRequest))]
    public class LogHandler : AgentMessageHandler
    {
        /// <summary>
        /// Relative path; the constructor roots it in the common application data folder.
        /// </summary>
        private const string agentLogPath = "belvoLio\\Ralnovex\\Agent\\Log";
        /// <summary>
        /// Absolute paths used as they stand, unlike the agent and CLI poller paths, which are
        /// rooted in the common application data folder.
        /// </summary>
        private const string guiPollerLogDirectory = "C:\\Ralnovex\\Poller\\log";
        private const string guiPollerLogArchiveDirectory = "C:\\Ralnovex\\Poller\\log\\LogArchive";
        private const string cliPollerDataDirectory = @"belvoLio\Ralnovex\Agent\Modules\Poller";

        private readonly ILogDirectoryInfo logDirectoryInfo;
        private readonly ILogRepository logRepository;

        private readonly string agentLogDirectory;
        private readonly List<string> logDirectories;

        /// <summary>
        /// Set by Initialize; Wait throws NullReferenceException if called before it.
        /// </summary>
        private Task deleteFileTask;

        public LogHandler(ILogDirectoryInfo logDirectoryInfo, ILogRepository logRepository)
        {
            this.logDirectoryInfo = logDirectoryInfo ?? throw new ArgumentNullException("logDirectoryInfo");
            this.logRepository = logRepository ?? throw new ArgumentNullException("logRepository");

            var commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            agentLogDirectory = Path.Combine(commonApplicationData, agentLogPath);

            var cliPoller1DataPath = Path.Combine(commonApplicationData, cliPollerDataDirectory, "Primary\\Log");
            var cliPoller1DataArchivePath = Path.Combine(cliPoller1DataPath, "LogArchive");

            var cliPoller2DataPath = Path.Combine(commonApplicationData, cliPollerDataDirectory, "Secondary\\Log");
            var cliPoller2DataArchivePath = Path.Combine(cliPoller2DataPath, "LogArchive");

            // The order matters for GetFile: when copies of a name have equal write times, the
            // directory listed first wins.
            logDirectories = new List<string>{agentLogDirectory
                                             , guiPollerLogDirectory
                                             , guiPollerLogArchiveDirectory
                                             , cliPoller1DataPath
                                             , cliPoller1DataArchivePath
                                             , cliPoller2DataPath
                                             , cliPoller2DataArchivePath};
        }
      
        #region IMessageHandler Members

        /// <summary>
        /// Unknown content types throw ProtocolException to the caller; the three known handlers
        /// report errors inside their response instead of throwing.
        /// </summary>
        public override void Handle(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            base.Handle(message, cancellationToken);

            if (MessageEnvelopeFactory.Default.HasContentType<LogContentRequest>(message))
            {
                var response = HandleLogContentRequest(message);
                SendResponse(message, response);
            }
            else if (MessageEnvelopeFactory.Default.HasContentType<LogLevelRequest>(message))
            {
                var response = HandleLogLevelRequest(message);
                SendResponse(message, response);
            }
            else if (MessageEnvelopeFactory.Default.HasContentType<LogListRequest>(message))
            {
                var response = HandleLogListRequest(message);
                SendResponse(message, response);
            }
            else
            {
                throw new ProtocolException($"Unrecognized message type: {message.Header.Destination?.ToString()}");
            }
        }

        private LogContentResponse HandleLogContentRequest(IMessageEnvelope message)
        {
            string errorMessage = null;

            var content = string.Empty;
            try
            {
                var request = MessageEnvelopeFactory.Default.ReadContentAs<LogContentRequest>(message);
                // Searches every configured directory and returns the newest copy of the named
                // file.
                content = logDirectoryInfo.GetFile(logDirectories, request.FileName);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Log.Debug("Error getting log content.", ex);
            }

            return new LogContentResponse { Content = content, ErrorMessage = errorMessage };
        }

        private LogLevelResponse HandleLogLevelRequest(IMessageEnvelope message)
        {
            try
            {
                var request = MessageEnvelopeFactory.Default.ReadContentAs<LogLevelRequest>(message);

                // Only null is rejected here; an empty module name passes on to Find, which then
                // matches every module installation.
                if (request.Module == null)
                {
                    return new LogLevelResponse {ErrorMessage = "Invalid module name: '" + request.Module + "'."};
                }

                var configs = logRepository.Find(request.Module).ToList();
                if (configs.Count == 0)
                {
                    return new LogLevelResponse {ErrorMessage = "Log4Net configuration file could not be found for '" + request.Module + "' module."};
                }

                // Each file is loaded, changed and saved in turn. If one throws, files earlier in
                // the list keep their new level and later ones are left as they were; Save writes
                // only files whose level actually changed.
                foreach (var config in configs)
                {
                    config.Load();
                    config.Level = request.Level;
                    config.Save();
                }
          
                return new LogLevelResponse {ErrorMessage = null};
            }
            catch (Exception ex)
            {
                Log.Debug("Error setting log level", ex);
                return new LogLevelResponse { ErrorMessage = ex.Message };
            }
        }

        private LogListResponse HandleLogListRequest(IMessageEnvelope message)
        {
            IEnumerable<string> logList = null;
            string content = null;

            try
            {
                var request = MessageEnvelopeFactory.Default.ReadContentAs<LogListRequest>(message);
                // A null or empty filter lists every file.
                logList = logDirectoryInfo.GetFiles(logDirectories, request.Filter);
            }
            catch (Exception ex)
            {
                Log.Debug("Error getting log List", ex);
                content = ex.Message;
            }

            // On failure LogList is null and ErrorMessage carries the exception text.
            return new LogListResponse { LogList = logList, ErrorMessage = content };
        }

        #endregion

        public override void Initialize(ModuleContext context)
        {
            base.Initialize(context);
            deleteFileTask = DeleteFilesAsync(context.CancellationToken);
        }

        /// <summary>
        /// If posting fails with a router exception, a fresh T carrying the inner exception's
        /// message, or the outer one's when there is none, is posted instead; an exception from
        /// that second Post propagates.
        /// </summary>
        private void SendResponse<T>(IMessageEnvelope request, T response) where T : AgentResponse, new()
        {
            try
            {
                Post(request, response);
            }
            catch (MessageRouterException exception)
            {
                var errorResponse = new T { ErrorMessage = exception.InnerException != null ? exception.InnerException.Message : exception.Message };

                Log.Error("Failed to send response", exception);
                Post(request, errorResponse);
            }
        }

        /// <summary>
        /// The first deletion happens only after one full LogTidyInterval. Only the agent log
        /// directory is pruned, with a fixed one-week age limit. Cancellation during Task.Delay
        /// throws TaskCanceledException, ending the task as canceled, so Wait then throws
        /// AggregateException.
        /// </summary>
        private async Task DeleteFilesAsync(CancellationToken cancellationToken)
        {
            TimeSpan interval = DiagnosticsAppSettings.LogTidyInterval;
            TimeSpan oneWeek = TimeSpan.FromDays(7);
            while (!cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(interval, cancellationToken);
                Log.DebugFormat("Delete all old log files.");
                logDirectoryInfo.DeleteFiles(new List<string>{agentLogDirectory}, oneWeek);
            }
            cancellationToken.ThrowIfCancellationRequested();
        }

        public override void Wait()
        {
            deleteFileTask.Wait();
        }
    }
}

using Ralnovex.Log4Net.HttpLogAppender.Factory;
using Ralnovex.Log4Net.HttpLogAppender.FileLogging;
using Ralnovex.Log4Net.HttpLogAppender.HttpSender;
using log4net.Appender;
using log4net.Core;
using System;
using System.Configuration;
using System.Threading;
using DefaultErrorHandler = Ralnovex.Log4Net.HttpLogAppender.ErrorHandler.PropogateErrorHandler;
using DefaultEvaluator = Ralnovex.Log4Net.HttpLogAppender.TriggerClasses.CompositeTriggeringEventEvaluator;

namespace Ralnovex.Log4Net.HttpLogAppender.Appender
{
    /// <summary>
    /// The appender class used to add logging messages for Ralnovex collection and viewing.  The agent must be installed to complete
    /// the sequence.   The appender set was built by Ralnovex and only ever configured for Ralnovex.
    /// </summary>
    public class AgentHttpBatchAppender : BufferingAppenderSkeleton
    {
        private const int DefaultFlushTime = 5000; //5 seconds
        private readonly TimeSpan waitTime = TimeSpan.FromSeconds(30);
        private readonly CancellationTokenSource resendDelayCancellation;
        private readonly object configUpdateLock;
        
        private IAppenderHttpClientFactory httpClientFactory;
        private IAppenderLogItemSender logItemHttpSender;


        /// <summary>
        /// base(false) means events are not fixed when buffered; they are rendered later, when the
        /// batch is packaged.
        /// </summary>
        public AgentHttpBatchAppender() : base(false)
        {
            Enabled = true;
            CompressData = false;
            MaxFlushTimeoutMSecs = DefaultFlushTime;  //The final Flush() attempt
            LoggingBaseSendUrl = string.Empty;
            AccessKey = string.Empty;
            configUpdateLock = new object();
            httpClientFactory= null;
            logItemHttpSender = null;
            ErrorLogFileAppenderConfig = null;
            // LoggingBaseSendUrl is set to empty just above, so this condition is always true
            // here.
            if (string.IsNullOrEmpty(LoggingBaseSendUrl))
            {
                LoggingBaseSendUrl = string.Empty;
            }
            resendDelayCancellation = new CancellationTokenSource();
            // Configuration and send errors are rethrown as exceptions rather than being swallowed
            // by log4net's default handler.
            this.ErrorHandler = new DefaultErrorHandler();
        }

        /// <summary>
        /// Base Url for log endpoint
        /// </summary>
        public string LoggingBaseSendUrl { get; set; }

        /// <summary>
        ///  Additional Url maybe needed to route to a specific Ralnovex instance.
        /// </summary>
        public string ExtraUrlRouting { get; set; }

        /// <summary>
        /// use to authenticate with Higlight
        /// </summary>
        public string AccessKey { get; set; }

        /// <summary>
        /// Configuration for file logging which is done whenever it is provided.  Used to log this appenders own failures.
        /// </summary>
        public AppenderFileLoggingConfig ErrorLogFileAppenderConfig { get; set; }

        /// <summary>
        /// Logging actions are disabled whenever this is false.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// use compression when sending to Ralnovex
        /// </summary>
        public bool CompressData { get; set; }

        /// <summary>
        /// used for final flush attempts.
        /// </summary>
        public int MaxFlushTimeoutMSecs { get; set; }

        /// <summary>
        /// This is the largest number of events that will be queued up for sending
        /// before removing queued items (oldest first).
        /// </summary>
        public int MaxPendingQueueItems { get; set; }

        /// <summary>
        /// If this timeout is exceeded the request may fail.  Used by HttpClient and its HttpClientMessageHandler.
        /// </summary>
        public TimeSpan HttpRetryTimeout { get; set; }

        /// <summary>
        /// Number of times sending is retried.
        /// </summary>
        public int HttpRetryCount { get; set; }

        /// <summary>
        /// Used to indicate indicate that layout rendering is necessary.
        /// </summary>
        protected override bool RequiresLayout => true;

        /// <summary>
        /// Called whenever configuration updates are made.  Stops the previous HttpSender to new requests before
        /// closing and creating a new HttpSender and HttpClientFactory. 
        /// </summary>
        public override void ActivateOptions()
        {
            // When Enabled is false, configuration is skipped entirely, including the URL and key
            // checks; Append then drops every event.
            if (!Enabled) return;
            lock(configUpdateLock)
            {
                // The threshold is forced to All, overriding any configured threshold, so that
                // filtering is left to the evaluator.
                Threshold = Level.All;
                base.ActivateOptions();
                // enforce important limits here
                if (string.IsNullOrWhiteSpace(LoggingBaseSendUrl))
                {
                    throw new ConfigurationErrorsException("Unable to read LoggingBaseSendUrl from appender configuration.");
                }
                if (string.IsNullOrWhiteSpace(AccessKey))
                {
                    throw new ConfigurationErrorsException("Unable to read AccessKey from appender configuration.");
                }
                // The old sender is closed before its client factory is disposed, so it stops
                // taking events before its HTTP client goes away.
                logItemHttpSender?.Close();
                // Also flushes the buffer on a Fatal event or after waitTime (30 s), going by the
                // evaluator's arguments.
                Evaluator = new DefaultEvaluator(waitTime, Level.Fatal);
                httpClientFactory?.Dispose();
                httpClientFactory = new AppenderHttpClientFactory(LoggingBaseSendUrl, AccessKey, HttpRetryTimeout);
                FileLoggerAppenderFactory factory = new FileLoggerAppenderFactory(ErrorLogFileAppenderConfig, ErrorHandler);
                FileLogger appenderLogger = new FileLogger(factory);
                // The retry delay uses HttpRetryTimeout as its base. The seed comes from the
                // clock, so jitter differs between processes; the int cast keeps only the low 32
                // bits of the ticks.
                RetryDelayFactory retryFactory = new RetryDelayFactory(HttpRetryTimeout, (int)DateTime.UtcNow.Ticks, resendDelayCancellation.Token);
                AgentLogMessageFactory msgPackFactory = new AgentLogMessageFactory(appenderLogger, new AgentRegistryReader(appenderLogger), RenderLoggingEvent);
                logItemHttpSender = new AppenderLogItemSender(appenderLogger, httpClientFactory, new AppenderHttpContentFactory(), msgPackFactory,
                    retryFactory, ErrorHandler, MaxPendingQueueItems, HttpRetryCount, CompressData);
                // Not awaited; sending runs in the background, and a fault in that task is not
                // observed here.
                logItemHttpSender.StartAsync(MaxFlushTimeoutMSecs, ExtraUrlRouting);  // Sends the buffered messages to client for transmission.
            }
        }

        /// <summary>
        /// The place where log messages are recorded.  If enabled, overrides the base class's Append.  If enabled, the base class constraints are bypassed.
        /// </summary>
        /// <param name="loggingEvent"></param>
        protected override void Append(LoggingEvent loggingEvent)
        {
            // Events are dropped when the appender is disabled, closing down, or has no open
            // sender, for example before ActivateOptions has run.
            if (!Enabled || loggingEvent==null || resendDelayCancellation.IsCancellationRequested || (logItemHttpSender?.IsClosedForEvents()??true)) return;
            base.Append(loggingEvent);
        }

        protected override void SendBuffer(LoggingEvent[] events)
        {
            // Batches are handed to the sender's queue; if no sender exists, the batch is
            // discarded.
            logItemHttpSender?.AddEventsToQueue(events);
        }

        /// <summary>
        /// Cleanout everything left, flush a final time and close the logger and client factory.
        /// </summary>
        protected override void OnClose()
        {
            // base.OnClose flushes the buffer into the sender before the final timed flush and the
            // shutdown below.
            base.OnClose();
            Flush(MaxFlushTimeoutMSecs);
            // Cancelling here ends any pending retry delays, so Close is not blocked waiting for
            // them.
            resendDelayCancellation?.Cancel();
            logItemHttpSender?.Close();
            logItemHttpSender = null;
            httpClientFactory?.Dispose();
            httpClientFactory = null;
            // Disposed last, after every user of its token has been closed.
            resendDelayCancellation?.Dispose();
        }
    }
}

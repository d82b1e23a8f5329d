using Ralnovex.Log4Net.HttpLogAppender.Dto;
using Ralnovex.Log4Net.HttpLogAppender.Dtos;
using Ralnovex.Log4Net.HttpLogAppender.Factory;
using Ralnovex.Log4Net.HttpLogAppender.FileLogging;
using log4net.Appender;
using log4net.Core;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Log4Net.HttpLogAppender.HttpSender
{
    internal class AppenderLogItemSender : IAppenderLogItemSender
    {
        /// <summary>
        /// Used when the configured buffer size is zero or negative.
        /// </summary>
        private const int DefaultMaximumBufferItemsSize = 512;
        /// <summary>
        /// Used when the configured retry count is zero or negative.
        /// </summary>
        private const int DefaultMaximumSendRetries = 3;

        private readonly IFileLogger fileLogger;
        private readonly log4net.Core.IErrorHandler errorHandler;
        private readonly bool compressData;
        private readonly object queueLock;
        private int maxFlushTimeoutMSecs;
        private readonly int maxRetries; 
        private readonly int maxBufferItems; 
        private readonly CancellationTokenSource cancelSource;

        private BlockingCollection<QueueLogMessageContainer>? loggingQueue;
        private TaskCompletionSource<bool> loggerTaskStarted;
        private Task? loggerPostingTask;

        private readonly IAppenderHttpClientFactory httpClientFactory;
        private readonly IAppenderHttpContentFactory httpContentLoggingFactory;
        private readonly IAgentLogMessageFactory logMsgFactory;
        private readonly IRetryDelayFactory retryDelayFactory;

        // predefined response that indicates that the post failed without a response from the logging endpoidnt. It uses the closest standard code
        private readonly HttpResponseMessage DefaultEndpointGoneResponse = new HttpResponseMessage(HttpStatusCode.NotFound);

        // ensure multiple instances of the logging service don't interact strangely
        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1); 

        public AppenderLogItemSender(
            IFileLogger fileAppender, 
            IAppenderHttpClientFactory clientFactory, 
            IAppenderHttpContentFactory httpContentFactory, 
            IAgentLogMessageFactory msgFactory, 
            IRetryDelayFactory retryDelayFactory,
            log4net.Core.IErrorHandler errorHandler, 
            int maxBufferItems, 
            int maxRetryAttempts,
            bool compress)
        {
            this.compressData = compress;
            this.maxRetries = maxRetryAttempts;
            this.maxBufferItems = maxBufferItems;

            this.fileLogger = fileAppender ?? throw new ArgumentNullException(nameof(fileAppender));
            this.errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler)); ;
            this.httpClientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            this.httpContentLoggingFactory = httpContentFactory ?? throw new ArgumentNullException(nameof(httpContentFactory));
            this.logMsgFactory = msgFactory ?? throw new ArgumentNullException(nameof(msgFactory));
            this.retryDelayFactory = retryDelayFactory ?? throw new ArgumentNullException(nameof(retryDelayFactory));

            this.cancelSource = new CancellationTokenSource();  
            this.queueLock = new object();
            loggingQueue = new BlockingCollection<QueueLogMessageContainer>();

            // Defaults are applied after the fields are set, so a non-positive argument never
            // remains in effect.
            if (maxRetryAttempts <= 0)
            {
                this.maxRetries = DefaultMaximumSendRetries;
            }
            if (maxBufferItems <= 0)
            {
                this.maxBufferItems = DefaultMaximumBufferItemsSize;
            }
        }

        /// <summary>
        /// Public entry point to startup the sender service, based on the default configuration
        /// </summary>
        /// <param name="timeoutFlushmSecs">How long to wait on a new internal queue for</param>
        /// <param name="urlRoute">The specifc URL route to post from</param>
        public async Task StartAsync(int timeoutFlushmSecs, string urlRoute)
        {
            lock (this.queueLock)
            {
                this.maxFlushTimeoutMSecs = timeoutFlushmSecs;
                if (this.loggerPostingTask == null)
                {
                    // A fresh completion source is created only with a new consumer task, so a
                    // second start while one runs waits on the source that consumer signals.
                    this.loggerTaskStarted = new TaskCompletionSource<bool>(false);
                    // The semaphore is held only while Task.Run schedules the consumer, which then
                    // waits on the same semaphore before signalling start.
                    this.semaphoreSlim.Wait();
                    this.loggerPostingTask = Task.Run(async () => 
                    {
                        await ConsumeLoggingMessagesAsync(urlRoute);
                    });
                    this.semaphoreSlim.Release();
                }
            }

            // Only completes once the consumer has entered the semaphore.
            await this.loggerTaskStarted.Task;  // wait until we know the task has started, this is only triggered when received the initial event 
        }

        /// <summary>
        /// Public entry point to stop the logging service
        /// </summary>
        public void Close()
        {
            lock (this.queueLock)
            {
                if (this.loggerPostingTask != null)
                {
                    try
                    {
                        // Cancel comes before CompleteAdding so that the consumer loop and any
                        // retry delay both observe shutdown.
                        this.cancelSource.Cancel(true);
                        this.loggingQueue.CompleteAdding(); // stop the consumer loop (still able to remove items)
                        // Waits at most the flush timeout given to StartAsync; items still queued
                        // afterwards are dropped rather than sent.
                        this.loggerPostingTask.Wait(this.maxFlushTimeoutMSecs);   // wait for the task to complete
                        EmptyLoggingQueue(this.loggingQueue);    // empty any remaining queue items
                        this.loggingQueue.Dispose();
                        this.loggerPostingTask.Dispose();
                        this.cancelSource.Dispose();
                    }
                    catch (Exception ex)
                    {
                        var msg = $"EXCEPTION on {nameof(AppenderLogItemSender)} close down.";
                        SendMessageToFileLogger(nameof(AppenderLogItemSender), Level.Warn, msg, ex);
                    }

                    this.loggerPostingTask = null;
                    this.loggingQueue = null;
                }
            }
        }

        /// <summary>
        /// Public entry point to add a logging event to the process queue
        /// </summary>
        /// <param name="logEvent">A decorated logging event</param>
        public void AddEventsToQueue(LoggingEvent[] logEvent)
        { 
            if (logEvent.Length == 0)
            {
                return;
            }

            var queueContainer = new QueueLogMessageContainer(logEvent);
            // Once Close has cleared the queue, added events are silently ignored.
            this.loggingQueue?.Add(queueContainer);
        }

        /// <summary>
        /// Test to determine whether the logging has closed and the logging item more not process new data
        /// </summary>
        /// <returns>TRUE is service shutting down</returns>
        public bool IsClosedForEvents()
        {
            // A missing queue counts as closed, and so does one that is marked complete and empty.
            var result = 
                (loggingQueue?.IsCompleted ?? true)
                || this.loggerPostingTask == null;
            return result;
        }

        // clear the backlog of data to process
        private void EmptyLoggingQueue(BlockingCollection<QueueLogMessageContainer> collection)
        {
            while (collection.TryTake(out _)) { }
        }

        // background task loop to process log entries differentiating retryable and temporary errors from others
        private async Task ConsumeLoggingMessagesAsync(string urlRoute)
        {
            // use semaphore to prevent multi instance for non-thread safe access
            await this.semaphoreSlim.WaitAsync();
            // Signalled only after the semaphore is acquired, so StartAsync returns once this
            // consumer owns the loop.
            this.loggerTaskStarted.SetResult(true);

            while (!IsClosedForEvents() && !this.cancelSource.IsCancellationRequested)
            {
                try
                {
                    await IterateBlockingCollection(urlRoute);
                }
                catch (Exception ex)
                {
                    // thats it, avoid calling error handler, task to restart itself
                    string errMsg = "Unexpected exception logged in AppenderLogItemSender appender, method 'ConsumeLoggingMessagesAsync. Http Log sending stopped. Process Restart pending.";
                    SendMessageToFileLogger(nameof(ConsumeLoggingMessagesAsync), Level.Critical, errMsg, ex);
                    try  // wait before restart
                    {
                        // The five second pause stops a repeating fault from spinning the loop
                        // while it restarts.
                        await this.retryDelayFactory.MakeCancellableDelayTask(TimeSpan.FromSeconds(5));
                    }
                    catch (OperationCanceledException) { /* do nothing */ }
                }
            }

            this.semaphoreSlim.Release();
        }

        // agregation loop to combine multiple messages into a single Http call
        private async Task IterateBlockingCollection(string urlRoute)
        {
            int discardedItems = 0;
            // Blocks until an item arrives and ends only after CompleteAdding has been called and
            // the queue is empty.
            foreach (var item in this.loggingQueue.GetConsumingEnumerable())
            {
                // When the backlog reaches the limit, incoming items are dropped and their event
                // counts added to the discard total.
                if (this.loggingQueue.Count >= this.maxBufferItems || item == null)
                {
                    discardedItems += item?.LogEvents.Length ?? 0;
                    continue;
                }

                try
                {
                    var postData = this.logMsgFactory.PackageLogMessages(item);
                    if (postData == null)
                    {
                        continue;
                    }
                    // Reports how many events were dropped since the last successful send; the
                    // total resets to zero once a send succeeds.
                    postData.DiscardedLogMessageCount = discardedItems;

                    var shouldRetry = await SendLogMessagesAsync(urlRoute, postData);
                    if (shouldRetry)
                    {
                        // A failed item is requeued at the back until its send count runs out or
                        // the sender closes, so other items are not held up.
                        item.DecrementSendCount();
                        if (!item.IsSendCountExhausted && !IsClosedForEvents())
                        {
                            this.loggingQueue.Add(item);
                        }
                        else  // give up and move onto next item by counting as discard
                        {
                            discardedItems += item?.LogEvents.Length ?? 0;
                        }
                    }
                    else
                    {
                        discardedItems = 0;
                    }
                }
                catch (TaskCanceledException) { /* nothing - handled elsewhere */ }
                catch (Exception ex)
                { 
                    SendMessageToFileLogger(nameof(IterateBlockingCollection), Level.Critical, $"Exception in handling a log item: {item.ToString() ?? "null"}", ex);
                }
            }
        }

        // Send the log entries back to the configured Http endpoint
        private async Task<bool> SendLogMessagesAsync(string urlRoute, AgentLogMessage logQueueItem)
        {
            // For example, with three retries the delays are requested for 2 and then 1 remaining
            // attempts, and failure is only logged on the last try.
            var attempts = this.maxRetries;
            while (attempts > 0)
            {
                var (httpResponse, postPath, ex) = await HttpSendLogMessagesAsync(urlRoute, logQueueItem);

                // A thrown exception leaves the default 404 response, so it is treated as a failed
                // send and retried.
                if (httpResponse.IsSuccessStatusCode)
                {
                    return false;
                }

                var fullPath = GetFullPostPath(postPath, urlRoute);
                await ProcessSendFailStatusAsync(attempts == 1, fullPath, httpResponse, ex);

                attempts--;
                if (attempts > 0)
                {
                    // provide an increasing delay between each retry 
                    var retryDelay = this.retryDelayFactory.MakeRetryDelayTask(attempts);
                    await retryDelay;
                }
            }
            // After every attempt fails, the client is rebuilt so that the next item starts on a
            // fresh connection.
            this.httpClientFactory.RegenerateHttpClient();
            return true;
        }

        // function to generate complete URL from base and route even if the base is null - needed when we wrap up loging errors
        private string GetFullPostPath(Uri? baseUri, string extraRoute)
        {
            if (baseUri == null)
            {
                return $"Unknown/{extraRoute}";
            }

            // A relative route is resolved against the base address, so a trailing slash on the
            // base changes the resulting path.
            var fullPath = new Uri(baseUri, extraRoute)?.AbsoluteUri ?? $"Uri Unknown/{extraRoute}";
            return fullPath;
        }

        // the actual Http post to the endpoint and enre compression content
        private async Task<(HttpResponseMessage, Uri?, Exception?)> HttpSendLogMessagesAsync(string urlRoute, AgentLogMessage logQueueItem)
        {
            Exception? caughtException = null;
            // Default result used when the post throws before any response arrives.
            HttpResponseMessage httpResponse = this.DefaultEndpointGoneResponse;
            Uri? postPath = null;
            try
            {
                var httpClient = this.httpClientFactory.GetHttpClient();    // circuit breakers require a live connection on occasions
                postPath = httpClient.BaseAddress;

                using (var memStream = new MemoryStream())
                using (var content = await this.httpContentLoggingFactory.CreateContentStreamAsync(memStream, logQueueItem, this.compressData))
                {
                    // The content factory writes into the stream, so it is rewound before posting
                    // or an empty body would be sent.
                    memStream.Seek(0, System.IO.SeekOrigin.Begin);
                    
                    httpResponse = await PostDataToDataDogAsync(urlRoute, httpClient, content);
                }
            }
            catch (TaskCanceledException)
            {
                // A timeout from HttpClient surfaces as TaskCanceledException and is reported as a
                // 504 so that it is retried.
                return (new HttpResponseMessage(HttpStatusCode.GatewayTimeout), postPath, null);
            }
            catch (Exception ex)
            {
                caughtException = ex;
            }

            return (httpResponse, postPath, caughtException);
        }

        private async Task<HttpResponseMessage> PostDataToDataDogAsync(string urlRoute, HttpClient httpClient, HttpContent content)
        {
            try
            {
                return await httpClient.PostAsync(urlRoute, content);
            }
            catch (ObjectDisposedException)
            {
                // this probably indicates a DNS change invalidating the connection (bug / undocumentd behaviour in .NetHttpClient), so regenerate the connection
                this.httpClientFactory.RegenerateHttpClient();  
                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            }
        }

        // function to process fail status codes and 
        private async Task ProcessSendFailStatusAsync(bool shouldLog, string urlRoute, HttpResponseMessage httpResponse, Exception? ex)
        { 
            // Exceptions are logged on every attempt, whereas status failures are logged only on
            // the final one.
            if (ex != null)
            {
                var errMsg = $"Unexpected exception logged in {nameof(AppenderLogItemSender)} appender: {ex}'";
                SendMessageToFileLogger(nameof(ProcessSendFailStatusAsync), Level.Error, errMsg, ex);
                return;
            }
            if (shouldLog)
            {
                switch (httpResponse.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.Forbidden:
                        await SendSendFailMessage("Appender Service Credentials");
                        break;

                    case HttpStatusCode.NotFound:
                    case HttpStatusCode.BadGateway:
                        await SendSendFailMessage("Appender Service API missing");
                        break;

                    case HttpStatusCode.RequestTimeout:
                    case HttpStatusCode.GatewayTimeout:
                        await SendSendFailMessage("Appender Gateway fail / timeout");
                        break;

                    case HttpStatusCode.ServiceUnavailable:
                    case HttpStatusCode.InternalServerError:
                        await SendSendFailMessage("Gateway unavailable or internal error");
                        break;

                    case HttpStatusCode.PaymentRequired:
                    case HttpStatusCode.NotImplemented: // tooling error to run down
                    default:
                        await SendSendFailMessage("Appender Http SendService fault");
                        break;
                }  
            }

            async Task SendSendFailMessage(string extraMsg)
            {
                try
                {
                    string respContent = $"{extraMsg}; failure in {nameof(AppenderLogItemSender)} appender. Sent to: {urlRoute}";
                    // Reads the response body so that the service's error detail is included in
                    // the file log.
                    var respCode = httpResponse?.Content == null ? "Empty Stream" : await httpResponse.Content.ReadAsStringAsync();
                    if (httpResponse != null)
                    {
                        respContent = $"{respContent}. [Response: code:{httpResponse?.StatusCode}, {httpResponse?.ReasonPhrase} / {respCode}]";
                    }
                    SendMessageToFileLogger(nameof(ProcessSendFailStatusAsync), Level.Error, respContent, ex);
                }
                catch (Exception ex2)
                {
                    // Used if building or writing the message fails, so a logging fault never
                    // escapes the send loop.
                    this.errorHandler.Error($"Send error: {extraMsg}.", ex2);
                }
            }
        }

        private void SendMessageToFileLogger(string loggerName, Level level, string errMsg, Exception? ex)
        {
            try
            {
                // Failures are routed to the separate file logger and not back into the HTTP
                // appender, so they cannot loop.
                this.fileLogger?.SendToFileLogger(this.GetType(), loggerName, level, errMsg, ex);
            }
            catch (Exception newEx)
            {
                // Falls back to the log4net error handler if the file logger itself throws.
                this.errorHandler.Error(errMsg, newEx);
            }
        }
    }
}

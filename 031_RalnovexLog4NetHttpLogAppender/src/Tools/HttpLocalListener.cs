/*
 * Runs an HttpListener on a background task and records each request's raw URL, method, X-API-KEY
 * header and body. Gzip bodies are decompressed, and the body is deserialized as an
 * AgentLogMessage before the listener replies with ReturnCode. After each request it completes a
 * shared completion source, and tests call ResetWaitTask between requests to get a fresh signal.
 * StopListener cancels the loop and then awaits the shutdown signal on that same source. Recorded
 * values stay until the next request overwrites them or ClearCache runs.
 */
using Ralnovex.Log4Net.HttpLogAppender.Dtos;
using System;
using System.Net;
using System.IO.Compression;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Log4Net.HttpLogAppender.Tools
{
    /// <summary>
    /// Helper class, used in unit testing to pickup a local HTTP connection
    /// </summary>
    public class HttpLocalListener : IDisposable
    {
        private readonly string targetUrlToUse;
        private Task? listenerTask;
        private readonly CancellationTokenSource cancellation;
        private HttpListener? httpListener;
        /// <summary>
        /// One source serves both the per-request signal and the shutdown signal, and ResetWaitTask
        /// swaps it for a new one.
        /// </summary>
        private TaskCompletionSource<bool> httpCommandCompleted;

        public HttpLocalListener(string targetUrl)
        {
            targetUrlToUse = targetUrl;
            this.cancellation = new CancellationTokenSource();
            ReturnCode = HttpStatusCode.OK;
            // Creates the first source here, so both task properties are non-null before any
            // request arrives.
            ResetWaitTask();
        }

        public TaskCompletionSource<bool> HttpListenerCompletedTask
        { get { return this.httpCommandCompleted; } }

        /// <summary>
        /// Returns the same source as HttpListenerCompletedTask, not a separate shutdown source.
        /// </summary>
        public TaskCompletionSource<bool> ClosingDownTask
        { get { return this.httpCommandCompleted;  } }

        public AgentLogMessage? AgentLogMessageData { get; private set; }

        // this is the API URL that we receive against our target
        public string? RawUrl { get; private set; }

        public string? HttpAction { get; private set; }

        public string? ApiAuthorisationToken { get; private set; }

        /// <summary>
        /// Read when each response is written, so a change applies from the next request on.
        /// </summary>
        public HttpStatusCode ReturnCode { get; set; }

        public void StartListener(bool logToConsole)
        {
            if (this.listenerTask == null)
            {
                // While a task is recorded, a second call is ignored, so only one listener loop
                // runs.
                this.listenerTask = Task.Run(() => RunListener(logToConsole, this.cancellation.Token));
            }
        }

        /// <summary>
        /// Because this is async void, the caller gets control back at the first await and cannot
        /// observe when shutdown finishes.
        /// </summary>
        public async void StopListener()
        {
            if (this.listenerTask != null)
            {
                this.cancellation.Cancel();
                // If a request already completed this source and it was not reset, the close down
                // signal leaves it completed as it is.
                await this.ClosingDownTask.Task;
                // Waits at most five seconds and ignores whether the task finished in that time.
                this.listenerTask.Wait(5000);
            }
            this.listenerTask = null;
        }

        public void ResetWaitTask()
        {
            // Anyone already awaiting the old source keeps it; only later requests complete the
            // new one.
            Interlocked.Exchange(ref this.httpCommandCompleted, new TaskCompletionSource<bool>(false));
        }

        public void ClearCache()
        {
            // Strings are reset to empty rather than null, so only the message data reads as null
            // after clearing.
            HttpAction = string.Empty;
            RawUrl = string.Empty;
            ApiAuthorisationToken = string.Empty;
            AgentLogMessageData = null;
            ReturnCode = HttpStatusCode.OK;
        }

        private async Task RunListener(bool logToConsole, CancellationToken cancelToken)
        {
            using (this.httpListener = new HttpListener())
            {
                // If cancellation is already requested, the task ends with
                // OperationCanceledException before the prefix is bound.
                cancelToken.ThrowIfCancellationRequested();
                this.httpListener.Prefixes.Add(targetUrlToUse);
                this.httpListener.Start();

                while (!cancelToken.IsCancellationRequested)
                {
                    var getContextTask = this.httpListener.GetContextAsync();
                    // An infinite delay tied to the token lets WhenAny wake on cancellation as
                    // well as on a request. When the delay wins, the loop ends and the pending
                    // GetContextAsync is abandoned.
                    var waitCancelTask = Task.Delay(-1, cancelToken);

                    if (await Task.WhenAny(new Task[] { getContextTask, waitCancelTask }) == getContextTask)
                    {
                        var context = await getContextTask;
                        var request = context.Request;

                        RawUrl = request.RawUrl;
                        HttpAction = request.HttpMethod;
                        // The header indexer yields null when the header is absent.
                        ApiAuthorisationToken = request.Headers["X-API-KEY"];
                        var contentEncoding = request.Headers["Content-Encoding"];

                        try
                        {
                            var bodyText = DecodePayload(request, contentEncoding);

                            AgentLogMessageData = DecodeAgentMessage(bodyText);

                            if (logToConsole)
                            { 
                                LogToConsole(request, contentEncoding, bodyText);
                            }

                            var response = context.Response;
                            // Only reached when decoding and console output succeed; an exception
                            // skips writing the status code.
                            response.StatusCode = (int)this.ReturnCode;
                            var output = response.OutputStream;
                            output.Close();
                        }
                        catch (TaskCanceledException) { /* do nothing */ }
                        catch (Exception ex) 
                        {
                            Console.WriteLine(ex.Message);
                        }
                        // Signalled even when decoding failed, so a waiting test is released
                        // rather than blocked; a second request without a reset leaves the
                        // earlier result in place.
                        this.httpCommandCompleted.TrySetResult(true);
                    }
                }
                this.httpListener.Close();
                this.ClosingDownTask.TrySetResult(true);
            }
        }

        private static string DecodePayload(HttpListenerRequest request, string contentEncoding)
        {
            string bodyText = "";
            // A null header compares as not equal to "gzip", so requests without Content-Encoding
            // take the plain branch.
            if (string.Compare(contentEncoding, "gzip", StringComparison.OrdinalIgnoreCase) == 0)
            {
                using (var inputStream = request.InputStream)
                {
                    using (var contentStream = new GZipStream(inputStream, CompressionMode.Decompress))
                    using (var reader = new StreamReader(contentStream))
                    {
                        bodyText = reader.ReadToEnd();
                    }
                }
            }
            else
            {
                // StreamReader reads with its default UTF-8 decoding.
                using (var reqStream = request.InputStream)
                using (var reader = new StreamReader(request.InputStream))
                {
                    bodyText = reader.ReadToEnd();
                }
            }

            return bodyText;
        }

        private static void LogToConsole(HttpListenerRequest request, string contentEncoding, string bodyText)
        {
            // This check is case-sensitive, unlike DecodePayload, so a "GZIP" body is decoded but
            // not labelled COMPRESSED.
            Console.WriteLine("====" + request.RawUrl + "=======" + (contentEncoding == "gzip" ? "COMPRESSED" : "") + "====================");
            // A body that is not valid JSON throws here and is handled by the catch in
            // RunListener.
            using (var jDocument = JsonDocument.Parse(bodyText))
            {
                var jsonOptions = new JsonSerializerOptions
                {
                    AllowTrailingCommas = true,
                    DefaultIgnoreCondition = JsonIgnoreCondition.Never,
                    IncludeFields = true,
                    WriteIndented = true
                };
                var result = JsonSerializer.Serialize(jDocument.RootElement, jsonOptions);
                Console.WriteLine(result);
            }
        }

        private AgentLogMessage? DecodeAgentMessage(string bodyText)
        { 
            AgentLogMessage? dataPack = null;

            try
            {
                // Deserialization errors are swallowed, so an unparsable body leaves
                // AgentLogMessageData null while the request is still signalled.
                dataPack = JsonSerializer.Deserialize<AgentLogMessage>(bodyText, new JsonSerializerOptions
                {
                    AllowTrailingCommas = true,
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault,
                    IgnoreReadOnlyFields = true,
                    IgnoreReadOnlyProperties = true,
                    IncludeFields = true,
                    WriteIndented = true
                });

            }
            catch (Exception) { }

            return dataPack;
        }

        public void Dispose()
        {
            // Only the token source is disposed; StopListener is what ends the listener loop.
            this.cancellation.Dispose();
        }
    }
}

/*
 * Message handler that forwards each request received by the local proxy to the configured target
 * over HTTPS. Poller log posts are not forwarded: their body, gzip-decompressed when the request's
 * Accept-Encoding names gzip, is passed to LogPollerMessages and answered with 204. Other requests
 * get gzip and deflate Accept-Encoding entries added when they carry neither, lose empty bodies,
 * may have their body compressed with the configured compressor, and are rewritten to the target
 * host and sent. The response is then logged and, if the encodings were added here, decompressed
 * before it returns.
 */
#region References

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.Poller.TProxy.Compression;
using log4net;

#endregion

namespace Ralnovex.Agent.Modules.Poller.TProxy
{
  [SuppressMessage("ReSharper", "SuggestNullableForReferenceTypes")]
  internal partial class ProxyHandler : DelegatingHandler
  {
    /// <summary>
    /// Compared against the request's absolute path case-insensitively, and only for POST requests.
    /// </summary>
    internal const string PollerAgentLogMessagesUrl = "/bin/api/gateway/poller/logmessages";
    internal const string PollerLoggerName = "SNMP_LOG_POLLER";

    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly HttpClient httpsClient;
    private readonly IProxyConfiguration configuration;
    /// <summary>
    /// Null when the configuration's compression type is None, which turns off request compression
    /// in CanCompressContent.
    /// </summary>
    private readonly ICompressor uploadCompressor;
    /// <summary>
    /// Both compressors always exist, since they also decompress responses and log posts whatever
    /// the upload setting is.
    /// </summary>
    private readonly GZipCompressor gzipCompressor;
    private readonly DeflateCompressor deflateCompressor;
    private readonly ILog pollerLog;

    /// <summary>
    /// Logs poller messages to the logger named by PollerLoggerName.
    /// </summary>
    public ProxyHandler(
      IProxyConfiguration configuration,
      HttpClient httpsClient = null
    ) : this(configuration, LogManager.GetLogger(PollerLoggerName), httpsClient)
    {
    }

    public ProxyHandler(
      IProxyConfiguration configuration,
      ILog pollerLogger,
      HttpClient httpsClient = null
    )
    {
      this.pollerLog = pollerLogger ?? throw new ArgumentNullException(nameof(pollerLogger));

      if (configuration == null)
      {
        throw new ArgumentNullException("configuration");
      }

      if (configuration == null)
      {
        throw new ArgumentNullException("configuration");
      }

      gzipCompressor = new GZipCompressor();
      deflateCompressor = new DeflateCompressor();
      // Any value outside the three known types throws, so a constructed handler always has a
      // known compression setting.
      switch (configuration.CompressionType)
      {
        case CompressionType.None:
          break;
        case CompressionType.GZip:
          uploadCompressor = gzipCompressor;
          break;
        case CompressionType.Deflate:
          uploadCompressor = deflateCompressor;
          break;
        default:
          throw new ArgumentException(string.Format("Unexpected compression type:{0}", configuration.CompressionType), "configuration");
      }

      if (httpsClient == null)
      {
        // Redirects, cookies, credentials and automatic decompression are all off, so responses
        // reach the caller as the target sent them, apart from the decompression done in
        // HandleResponseAsync.
        var httpsHandler = new HttpClientHandler
        {
          AutomaticDecompression = DecompressionMethods.None,
          AllowAutoRedirect = false,
          PreAuthenticate = false,
          UseDefaultCredentials = false,
          UseCookies = false,
          Credentials = null,
          MaxRequestContentBufferSize = int.MaxValue,
          ClientCertificateOptions = ClientCertificateOption.Manual
        };

        this.httpsClient = new HttpClient(httpsHandler)
        {
          MaxResponseContentBufferSize = int.MaxValue,
          Timeout = TimeSpan.FromMinutes(5)
        };
      }
      else
      {
        this.httpsClient = httpsClient;
      }

      this.configuration = configuration;
    }

    /// <summary>
    /// The HTTPS client is disposed with the handler even when the caller supplied it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      if (disposing)
      {
        this.httpsClient.Dispose();
      }
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      if (IsPollerLogMessagePost(request))
      {
        return HandleLoggingRequestAsync(request, cancellationToken);
      }

      // Must run before sending, since the added Accept-Encoding headers travel with the forwarded
      // request.
      var autoDecompressResponse = TryAddResponseCompression(request);

      // The continuation receives the send task itself, so HandleResponseAsync can see a faulted
      // send rather than have it thrown here.
      var resultTask =
        this.HandleRequestAsync(request, cancellationToken)
          .ContinueWith(
            sendTask => this.HandleResponseAsync(sendTask, autoDecompressResponse, cancellationToken),
            cancellationToken
          ).Unwrap();

      return resultTask;
    }

    private bool TryAddResponseCompression(HttpRequestMessage request)
    {
      var hasEncoding = this.IsMarkedAsCompressed(request);

      if (hasEncoding)
      {
        request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue(gzipCompressor.ContentEncoding));
        request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue(deflateCompressor.ContentEncoding, 0.9));
      }

      return hasEncoding;
    }

    /// <summary>
    /// Returns true when no Accept-Encoding entry equals gzip's or deflate's content encoding,
    /// ignoring case; a request that already names either one returns false, and its response is
    /// left encoded.
    /// </summary>
    private bool IsMarkedAsCompressed(HttpRequestMessage request)
    {
      var result =
        !request
          .Headers
          .AcceptEncoding
          .Any(
            e =>
              StringComparer.OrdinalIgnoreCase.Equals(this.gzipCompressor.ContentEncoding, e.Value)
              || StringComparer.OrdinalIgnoreCase.Equals(this.deflateCompressor.ContentEncoding, e.Value)
          );

      return result;
    }

    private static bool IsPollerLogMessagePost(HttpRequestMessage request)
    {
      var result = request.Method == HttpMethod.Post && request.RequestUri.AbsolutePath.Equals(ProxyHandler.PollerAgentLogMessagesUrl, StringComparison.InvariantCultureIgnoreCase);

      return result;
    }

    private Task<HttpResponseMessage> HandleRequestAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      // Empty bodies are dropped first, so a zero-length body is neither compressed nor forwarded.
      RemoveEmptyContent(request);

      var compressable = CanCompressContent(request);
      RewriteRequestUri(request);
      if (compressable)
      {
        if (log.IsDebugEnabled)
        {
          log.InfoFormat($"Compressing HTTP request\nListenUrl: {request.RequestUri}.");
        }

        // The compressor yields the request to send; reading task.Result rethrows any compression
        // failure into the returned task.
        return uploadCompressor
          .CompressHttpContentAsync(request, cancellationToken)
          .ContinueWith(
            task => this.httpsClient.SendAsync(task.Result, cancellationToken),
            cancellationToken
          ).Unwrap();
      }
      else
      {
        if (log.IsDebugEnabled)
        {
          log.InfoFormat($"Not compressing HTTP request\nListenUrl: {request.RequestUri}.");
        }

        return this.httpsClient.SendAsync(request, cancellationToken);
      }
    }

    /// <summary>
    /// Pull log messages out of HTTP request and log them locally
    /// instead of forwarding them to the server.
    /// </summary>
    /// <param name="request">The HTTP request from the poller containing messages to consume.</param>
    /// <param name="cancellationToken">Standard HTTP request cancellation token.</param>
    /// <returns>A new task containing a 204 No Content message for any logged messages.</returns>
    private Task<HttpResponseMessage> HandleLoggingRequestAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      // The gzip choice looks at Accept-Encoding, not Content-Encoding. The last continuation
      // ignores the logging task, so the 204 is returned even when reading or logging failed.
      var result = (request.Headers?.AcceptEncoding?.FirstOrDefault(x => x.Value == this.gzipCompressor.ContentEncoding) != null
          ? gzipCompressor.DecompressHttpContentAsync(request.Content, cancellationToken)
          : request.Content.ReadAsStringAsync())
        .ContinueWith(this.LogPollerMessages)
        .ContinueWith((cTask) => Task.FromResult(new HttpResponseMessage(HttpStatusCode.NoContent))).Unwrap();

      return result;
    }

    /// <summary>
    /// Each message is logged on its own, so one failing message does not stop the rest.
    /// </summary>
    private void LogMessagesToLog4Net(string[] messages, Action<string> logAction)
    {
      for (var i = 0; i < messages.Length; i++)
      {
        var message = messages[i];
        try
        {
          logAction(message);
        }
        catch (Exception ex)
        {
          // non-throw, just log locally and fail silently to avoid the chicken or the egg problem of needing to log as the function that does the logging
          log.Warn($"Unable to log msg: {message} to agent logger for SNMP Poller", ex);
        }
      }
    }

    /// <summary>
    /// A missing Content-Length (null) is not zero, so bodies of unknown length can still be
    /// compressed.
    /// </summary>
    private bool CanCompressContent(HttpRequestMessage request)
    {
      var result =
        this.uploadCompressor != null
        && request.Content != null
        && request.Content.Headers.ContentLength != 0
        && this.configuration.CanCompressUrl(request.RequestUri);

      return result;
    }

    private static void RemoveEmptyContent(HttpRequestMessage request)
    {
      if (request.Content != null && request.Content.Headers.ContentLength == 0)
      {
        request.Content = null;
      }
    }

    private void RewriteRequestUri(HttpRequestMessage request)
    {
      var currentUri = request.RequestUri;
      var newUriBuilder = new UriBuilder(currentUri)
      {
        Scheme = Uri.UriSchemeHttps,
        Host = this.configuration.TargetEndpoint.Host,
        Port = this.configuration.TargetEndpoint.Port
      };

      request.RequestUri = newUriBuilder.Uri;
      request.Headers.Host = this.configuration.TargetEndpoint.Host;

      if (log.IsDebugEnabled)
      {
        log.Debug($"HTTP request\nListenUrl: {currentUri}\nTargetUrl: {request.RequestUri}\nVersion: {request.Version}\nMethod: {request.Method}\n{request.Headers}");
      }
      else if (log.IsInfoEnabled)
      {
        log.Debug($"HTTP request\n>>> {request.Method} {request.RequestUri?.PathAndQuery}");
      }
    }

    private Task<HttpResponseMessage> HandleResponseAsync(
      Task<HttpResponseMessage> sendTask,
      bool autoDecompressResponse,
      CancellationToken cancellationToken
    )
    {
      // A faulted send is handed back unchanged so the caller sees the original exception.
      if (sendTask.IsFaulted)
      {
        log.Error($"Failed to get response; possibly timed out.", sendTask.Exception);
        return sendTask;
      }

      var response = sendTask.Result;

      // Chunked transfer encoding is turned off on every response that reaches this point, before
      // any decompression.
      response.Headers.TransferEncodingChunked = false;
      var logMsg = $"HTTP response\n<<< {(int)response.StatusCode} ({response.Content?.Headers?.ContentLength ?? 0}B) {response.RequestMessage.Method} {response.RequestMessage.RequestUri?.PathAndQuery}";
      if (response.IsSuccessStatusCode)
      {
        log.Debug(logMsg);
      }
      else
      {
        log.Error(logMsg);
      }

      // Decompression happens only when this handler added the Accept-Encoding entries; a response
      // without content is returned as sent.
      if (!autoDecompressResponse || response.Content == null)
      {
        return sendTask;
      }

      // Gzip is checked before deflate, so a response listing both is decompressed with gzip.
      if (response.Content.Headers != null && response.Content.Headers.ContentEncoding.Contains(this.gzipCompressor.ContentEncoding))
      {
        return gzipCompressor.DecompressHttpContentAsync(response, cancellationToken);
      }

      if (response.Content.Headers != null && response.Content.Headers.ContentEncoding.Contains(this.deflateCompressor.ContentEncoding))
      {
        return deflateCompressor.DecompressHttpContentAsync(response, cancellationToken);
      }

      return sendTask;
    }
  }
}

/*
 * Logs HTTP traffic as a delegating handler in a request pipeline. When debug logging is off, it
 * passes each request straight to the inner handler. Otherwise it logs the request, its body, the
 * response and the response body at debug level, and masks every configured secret string in each
 * logged text. A static counter shared by all instances tags each exchange, so its request and
 * response lines can be matched in the log.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Meraki.Api.Common
{
    public class LoggingHandler : DelegatingHandler
    {
        private readonly log4net.ILog log;
        private readonly IReadOnlyList<string> secrets;
        /// <summary>
        /// Shared by every handler instance. Interlocked.Increment gives each logged exchange a
        /// distinct id even under concurrent calls, and the first id is 1.
        /// </summary>
        private static long requestId = 0L;

        /// <summary>
        /// Passes an empty secret list, so logged text is never masked.
        /// </summary>
        public LoggingHandler(log4net.ILog log, HttpMessageHandler innerHandler)
            : this(log, new List<string>(), innerHandler)
        {
        }

        public LoggingHandler(log4net.ILog log, IReadOnlyList<string> secrets, HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
            this.log = log;
            this.secrets = secrets;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Returning here skips the counter and all body reads, so no logging cost arises when
            // debug is off.
            if (!log.IsDebugEnabled)
            {
               return await base.SendAsync(request, cancellationToken);
            }

            var id = Interlocked.Increment(ref requestId);

            log.Debug($"[{id}] Request: {this.HideSecrets($"{request}")}");

            if (request.Content != null)
            {
                // The body is read before sending so it appears in the log ahead of the response.
                var requestContent = await request.Content.ReadAsStringAsync();
                log.Debug($"[{id}] Request Content {this.HideSecrets(requestContent)}");
            }

            var response = await base.SendAsync(request, cancellationToken);

            // Logs the URI from the response's RequestMessage, which ties the response line to its
            // request.
            log.Debug($"[{id}] Response: {response.RequestMessage.RequestUri} {this.HideSecrets($"{response}")}");

            if (response.Content != null)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                // Empty bodies produce no content line.
                if (responseContent.Length > 0)
                {
                    log.Debug($"[{id}] Response Content: {HideSecrets(responseContent)}");
                }
            }

            return response;
        }

        /// <summary>
        /// Replaces every exact, case-sensitive occurrence of each secret in list order; with
        /// secret "abc", "key=abc" becomes "key=&lt;secret&gt;".
        /// </summary>
        private string HideSecrets(string text)
        {
            if (this.secrets.Count == 0)
            {
                return text;
            }

            foreach (var s in this.secrets)
            {
                text = text.Replace(s, "<secret>");
            }

            return text;
        }
    }
}

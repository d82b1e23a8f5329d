// Stand-in for the OWIN HttpListener host (not served): listens with System.Net.HttpListener and
// hands each request, as an HttpRequestMessage, to the app's handler, then writes its response.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin.Host.HttpListener
{
    public sealed class OwinHttpListener : IDisposable
    {
        private static readonly string[] framingHeaders = { "Content-Length", "Transfer-Encoding", "Connection", "Keep-Alive" };
        private readonly System.Net.HttpListener listener = new System.Net.HttpListener();
        private readonly HttpMessageInvoker invoker;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        internal OwinHttpListener(string url, HttpMessageHandler handler)
        {
            this.invoker = new HttpMessageInvoker(handler);
            this.listener.Prefixes.Add(url);
            this.listener.Start();
            Task.Run(this.AcceptAsync);
        }

        public void Dispose()
        {
            this.stop.Cancel();
            this.listener.Close();
            this.invoker.Dispose();
        }

        private async Task AcceptAsync()
        {
            while (!this.stop.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync();
                }
                catch (Exception) when (this.stop.IsCancellationRequested)
                {
                    return;
                }

                var ignored = this.HandleAsync(context);
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                if (context.Request.HasEntityBody)
                {
                    request.Content = new StreamContent(context.Request.InputStream);
                }

                foreach (var name in context.Request.Headers.AllKeys)
                {
                    var values = context.Request.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(name, values);
                    }
                }

                using (var response = await this.invoker.SendAsync(request, this.stop.Token))
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    context.Response.StatusDescription = response.ReasonPhrase ?? response.StatusCode.ToString();
                    var headers = response.Headers.Concat(response.Content?.Headers ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>>>());
                    foreach (var header in headers.Where(h => !framingHeaders.Contains(h.Key, StringComparer.OrdinalIgnoreCase)))
                    {
                        foreach (var value in header.Value)
                        {
                            context.Response.Headers.Add(header.Key, value);
                        }
                    }

                    // The whole response body is read into memory before anything is written, and
                    // Content-Length is set from it; the OWIN HttpListener host, unlike this stub,
                    // lets the app write to the response stream as it goes.
                    var body = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync();
                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}

/*
 * Hosts the proxy in-process: OpenAsync starts an OWIN self-host on the listen endpoint, and its
 * Web API pipeline runs every request through a ProxyHandler. CloseAsync or Dispose stops the
 * host. Both async methods finish their work synchronously and return completed tasks.
 */
#region References

using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using Microsoft.Owin.Host.HttpListener;
using Microsoft.Owin.Hosting;
using Owin;

#endregion

namespace Ralnovex.Agent.Modules.Poller.TProxy
{
  internal sealed class ProxyServer : IDisposable
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly IProxyConfiguration configuration;
    private IDisposable httpServer;

    public ProxyServer(IProxyConfiguration configuration)
    {
      this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    public Task OpenAsync()
    {
      var listenBaseUri = new UriBuilder(Uri.UriSchemeHttp, this.configuration.ListenEndpoint.Host, this.configuration.ListenEndpoint.Port).Uri;

      log.Info($"Starting TProxy on '{listenBaseUri}' to 'https://{this.configuration.TargetEndpoint.Host}'");

      HttpConfiguration httpConfig = new HttpConfiguration();

      httpConfig.MessageHandlers.Add(
        new ProxyHandler(
          this.configuration
        )
      );

      // The returned handle keeps the listener running until it is disposed.
      this.httpServer =
        WebApp.Start(
            listenBaseUri.AbsoluteUri, app =>
            app.UseWebApi(httpConfig)
          );

      if(log.IsDebugEnabled)
      {
        log.Debug($"Dummy log line to make sure dll is copied local - {typeof(OwinHttpListener).FullName}");
      }

      return Task.FromResult(0);
    }

    public Task CloseAsync()
    {
      log.Info("Closing TProxy");
      this.httpServer.Dispose();
      return Task.FromResult(0);
    }

    public void Dispose()
    {
      // Null-tolerant, so disposing a server that was never opened does nothing.
      this.httpServer?.Dispose();
    }
  }
}

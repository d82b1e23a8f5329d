// Stand-in for the OWIN app builder and the Web API extension that 003's ProxyServer calls (the
// OWIN packages are not served). The app is one HttpMessageHandler: UseWebApi hands it the served
// ASP.NET Web API's HttpServer, which runs the configured message handlers.
using System;
using System.Net.Http;
using System.Web.Http;

namespace Owin
{
    public interface IAppBuilder
    {
        IAppBuilder Use(object middleware, params object[] args);
    }

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            return builder.Use(new HttpServer(configuration));
        }
    }

    internal sealed class AppBuilder : IAppBuilder
    {
        public HttpMessageHandler Handler { get; private set; }

        public IAppBuilder Use(object middleware, params object[] args)
        {
            this.Handler = middleware as HttpMessageHandler
                ?? throw new NotSupportedException("Only an HttpMessageHandler can be used.");
            return this;
        }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>
        /// Builds the app and listens on the url until the returned object is disposed. A bind
        /// failure throws from here.
        /// </summary>
        public static IDisposable Start(string url, Action<global::Owin.IAppBuilder> startup)
        {
            var app = new global::Owin.AppBuilder();
            startup(app);
            return new Host.HttpListener.OwinHttpListener(url, app.Handler);
        }
    }
}

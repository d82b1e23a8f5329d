using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Microsoft.Win32;
using Ralnovex.Agent.Framework;
using Xunit;

namespace Ralnovex.Agent.Service.Controller.Tests
{
    /// <summary>
    /// The agent's status endpoint, served here with a status the test chooses.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public sealed class StatusEndpoint : IAgentController
    {
        public HttpStatusCode GatewayStatus { get; set; } = HttpStatusCode.OK;

        public AgentStatus GetStatus()
        {
            // A new status is built on each call from the current GatewayStatus, so a change made
            // by a test shows at the next refresh.
            return new AgentStatus(new AgentName("ABC234"), "Lab agent", GatewayStatus, new Uri("http://127.0.0.1:8780/"));
        }
    }

    /// <summary>
    /// Records what the presenter shows.
    /// </summary>
    public sealed class RecordingView : IServiceControllerView
    {
        /// <summary>
        /// Keys are id, name, server, connection, tooltip and service, each set by the methods
        /// below; a later call overwrites the earlier value.
        /// </summary>
        public readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

        public IServiceControllerPresenter Presenter { get; set; }

        public bool StartEnabled { get; set; }

        public bool StopEnabled { get; set; }

        public bool RestartEnabled { get; set; }

        public bool ResetActivationCodeEnabled { get; set; }

        public void ShowNotification(string caption, string text, NotificationIcon icon)
        {
        }

        public void SetAgentIdentifierText(string identifier) => Set("id", identifier);

        public void SetAgentNameText(string name) => Set("name", name);

        public void SetConnectionStatusText(Uri serverAddress, string statusText, string toolTipText)
        {
            Set("server", serverAddress?.ToString());
            Set("connection", statusText);
            Set("tooltip", toolTipText);
        }

        public void SetStatusText(string statusText) => Set("service", statusText);

        public void Dispose()
        {
        }

        /// <summary>
        /// Writes take a lock on Texts because the presenter's status polling, and not only the
        /// test thread, may call the view.
        /// </summary>
        private void Set(string key, string value)
        {
            lock (Texts)
            {
                Texts[key] = value;
            }
        }
    }

    /// <summary>
    /// The endpoint at the address the model finds for an installed agent service 8.2.0.0.
    /// </summary>
    public sealed class HostedEndpoint : IDisposable
    {
        private readonly ServiceHost host;

        public HostedEndpoint()
        {
            // A new folder for each fixture, so the registry entry below does not mix with other
            // runs.
            var registry = Path.Combine(Path.GetTempPath(), "ralnovex-controller-" + Guid.NewGuid().ToString("N"));
            // Set before the registry write, so that this write and the model's lookups in this
            // process both use that folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\HL.Agent.Service-8.2.0.0", "ServiceName", "HL.Agent.Service-8.2.0.0");
            // The service is hosted as this one instance, which the class's
            // InstanceContextMode.Single needs; the property initializer has already run, so
            // Endpoint is set.
            host = new ServiceHost(Endpoint);
            host.AddServiceEndpoint(typeof(IAgentController), new NetNamedPipeBinding { TransferMode = TransferMode.Streamed }, "net.pipe://localhost/agentcontroller/8.2.0.0");
            host.Open();
        }

        public StatusEndpoint Endpoint { get; } = new StatusEndpoint();

        public void Dispose()
        {
            host.Close();
        }
    }

    /// <summary>
    /// One HostedEndpoint is shared by all tests here, while this class itself is disposed after
    /// each test.
    /// </summary>
    public class ServiceControllerPresenterTests : IClassFixture<HostedEndpoint>, IDisposable
    {
        private readonly StatusEndpoint endpoint;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public ServiceControllerPresenterTests(HostedEndpoint hosted)
        {
            endpoint = hosted.Endpoint;
            // The shared endpoint may still hold a status that a previous test set.
            endpoint.GatewayStatus = HttpStatusCode.OK;
        }

        [Fact]
        public void RefreshShowsTheAgentsStatusAndTheServiceState()
        {
            var view = new RecordingView();
            var presenter = new ServiceControllerPresenter(view, new ServiceControllerModel(), cancellation.Token);
            try
            {
                // The asserts follow with no wait, so RefreshStatus is expected to have updated
                // the view by the time it returns.
                presenter.RefreshStatus();

                Assert.Equal("ABC234", view.Texts["id"]);
                Assert.Equal("Lab agent", view.Texts["name"]);
                Assert.Equal(Strings.ConnectionStatusConnected, view.Texts["connection"]);
                Assert.Equal("http://127.0.0.1:8780/", view.Texts["server"]);
                Assert.Equal(Strings.ServiceControllerStatusStopped, view.Texts["service"]);
                Assert.True(view.StartEnabled);
                Assert.False(view.StopEnabled);
            }
            finally
            {
                ShutDown(presenter);
            }
        }

        [Fact]
        public void EveryConnectionStateTheAgentReportsHasItsText()
        {
            // Not found and internal server error both map to the same not-connected text.
            var expected = new Dictionary<HttpStatusCode, string>
            {
                [HttpStatusCode.OK] = Strings.ConnectionStatusConnected,
                [HttpStatusCode.Forbidden] = Strings.ConnectionStatusForbidden,
                [HttpStatusCode.Unauthorized] = Strings.ConnectionStatusUnauthorized,
                [HttpStatusCode.ServiceUnavailable] = Strings.ConnectionStatusServerMaintenance,
                [HttpStatusCode.NotFound] = Strings.ConnectionStatusNotConnected,
                [HttpStatusCode.InternalServerError] = Strings.ConnectionStatusNotConnected,
            };
            var view = new RecordingView();
            var presenter = new ServiceControllerPresenter(view, new ServiceControllerModel(), cancellation.Token);
            try
            {
                foreach (var state in expected)
                {
                    endpoint.GatewayStatus = state.Key;
                    presenter.RefreshStatus();
                    Assert.Equal(state.Value, view.Texts["connection"]);
                }
            }
            finally
            {
                ShutDown(presenter);
            }
        }

        /// <summary>
        /// As the program shuts down: cancel, wait for the status polling, then dispose.
        /// </summary>
        private void ShutDown(ServiceControllerPresenter presenter)
        {
            cancellation.Cancel();
            try
            {
                // Polling that stops on cancellation may surface as an AggregateException from
                // Wait, which is ignored here.
                presenter.Wait();
            }
            catch (AggregateException)
            {
            }

            presenter.Dispose();
        }

        public void Dispose()
        {
            // Cancels again for a test that ended without ShutDown; a second Cancel on the same
            // source has no further effect.
            cancellation.Cancel();
        }
    }
}

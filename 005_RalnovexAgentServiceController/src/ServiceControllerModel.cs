/*
 * Finds the newest installed Agent service by parsing versions out of service names, then reports
 * and changes that service's state through one shared ServiceController, and queries the agent
 * over a named pipe whose address carries the same version. Start, stop and activation-code reset
 * all go through ControlService, which acts only when the service is in the expected state and
 * then polls until it reaches the target state, the ten-minute timeout passes or cancellation is
 * requested. The service-state methods first check that the model has not been disposed.
 */
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System;
using Ralnovex.Agent.Framework;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Security;
using Ralnovex.Common.Utils.Parser;
using Ralnovex.Agent.Service.Controller.AgentControllerService;

namespace Ralnovex.Agent.Service.Controller
{
  public sealed class ServiceControllerModel : IServiceControllerModel
  {
    #region Private Members

    private const string LegacyRegexAgentService = @"^RalnovexAgentService(\d+\.\d+\.\d+\.\d+)$";
    private const string RegexAgentService = @"^HL\.Agent\.Service-(\d+\.\d+\.\d+\.\d+)$";
    private static readonly Regex legacyRegex = new Regex(LegacyRegexAgentService, RegexOptions.Compiled);
    private static readonly Regex regex = new Regex(RegexAgentService, RegexOptions.Compiled); 
    private static readonly Version zeroVersion = new Version(0, 0, 0, 0);
    /// <summary>
    /// Shared by every call; its ServiceName is set again before each use because the newest
    /// installed version can change between calls.
    /// </summary>
    private readonly ServiceController serviceController;
    private readonly TimeSpan serviceTimeout;
    private bool disposed;

    #endregion

    #region Construction

    public ServiceControllerModel()
    {
      this.serviceController = new ServiceController();
      this.serviceTimeout = TimeSpan.FromMinutes(10);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Opens a pipe client for the newest version, makes one GetStatus call and disposes the client
    /// when the using block exits.
    /// </summary>
    public AgentStatus GetAgentStatus()
    {
      using (var client = CreateAgentControllerClient())
      {
        return client.GetStatus();
      }
    }

    public ServiceControllerStatus GetServiceStatus()
    {
      this.CheckDisposed();
      serviceController.ServiceName = FindServiceInstance();
      serviceController.Refresh();
      return this.serviceController.Status;
    }

    #endregion

    #region IDisposable Implementation

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Starts a stopped service with the new code as start arguments; a service that is not in
        /// the Stopped state is left as it is.
        /// </summary>
        public async Task ResetActivationCodeAsync(ActivationCode activationCode, CancellationToken cancellationToken)
        {
            this.CheckDisposed();

            var args =  new AgentServiceCommandLine { ActivationCode = activationCode.ToString() }.ToCommandLineArgs().ToArray();

            Action action = () => serviceController.Start(args);

            await this.ControlService(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, action, Strings.MessageRalnovexAgentStartError, cancellationToken);
        }

        public Task StartServiceAsync(CancellationToken cancellationToken)
      {
      this.CheckDisposed();
      return this.ControlService(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running, () =>
        {
          this.serviceController.Start();
        }, Strings.MessageRalnovexAgentStartError, cancellationToken);
      }

      public Task StopServiceAsync(CancellationToken cancellationToken)
      {
      this.CheckDisposed();
      return this.ControlService(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped, () =>
        {
          this.serviceController.Stop();
        }, Strings.MessageRalnovexAgentStopError, cancellationToken);
      }

      #endregion

      #region Private Methods

      private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        /// <summary>
        /// Runs on a task. It returns without acting if the status is not initialStatus; otherwise
        /// it runs the action, then checks about once a second, so a start taking 3 s ends after
        /// about three polls.
        /// </summary>
        private Task ControlService(ServiceControllerStatus initialStatus, ServiceControllerStatus desiredStatus, Action action, string errorMessage, CancellationToken cancellationToken)
      {
      return Task.Factory.StartNew(() =>
        {
          this.serviceController.ServiceName = FindServiceInstance();
          this.serviceController.Refresh();
          if (this.serviceController.Status == initialStatus)
          {
            action();

            var startTime = DateTime.UtcNow;
            do
            {
              // Waiting on the token's handle rather than sleeping lets cancellation end the wait
              // at once, and the next line then throws.
              cancellationToken.WaitHandle.WaitOne(1000);
              cancellationToken.ThrowIfCancellationRequested();
              if ((DateTime.UtcNow.Subtract(startTime) > this.serviceTimeout))
              {
                throw new System.TimeoutException(errorMessage);
              }

              this.serviceController.Refresh();
            } while (this.serviceController.Status != desiredStatus);
          }
        }, cancellationToken);
    }

    private static AgentControllerService.AgentControllerClient CreateAgentControllerClient()
    {
      var version = FindNewestVersion();
      // With no matching service installed, the address falls back to
      // AssemblyInformation.FileVersion.
      version = version == zeroVersion ? AssemblyInformation.FileVersion : version;


      var endpointBinding = new NetNamedPipeBinding { TransferMode = TransferMode.Streamed };
      var baseUrlFormat = @"net.pipe://localhost/agentcontroller/{0}";
      var baseUrl = string.Format(CultureInfo.InvariantCulture, baseUrlFormat, version);
      var baseUri = new Uri(baseUrl, UriKind.Absolute);
      var endpointAddress = new EndpointAddress(baseUri);
      var client = new AgentControllerClient(endpointBinding, endpointAddress);
      return client;
    }

    /// <summary>
    /// A second call finds disposed already set and does nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!this.disposed)
      {
        if (disposing)
        {
          this.serviceController.Dispose();
        }

        this.disposed = true;
      }
    }

    private static Version FindNewestVersion()
    {
      var services = ServiceController.GetServices();
      
      Version result = zeroVersion;
      foreach (var service in services)
      {
        var match = regex.Match(service.ServiceName);
        if (!match.Success)
        {
          match = legacyRegex.Match(service.ServiceName);
        }

        if (match.Success)
        {
          var version = Version.Parse(match.Groups[1].Value);
          if (version > result)
          {
            result = version;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Throws when no Agent service is installed; otherwise it maps the newest version to its
    /// service name.
    /// </summary>
    private static string FindServiceInstance()
    {
      var version = FindNewestVersion();
      if (version == zeroVersion)
      {
        throw new InvalidOperationException("The Agent Service is not installed.");
      }

      return ServiceInstallation.GetServiceName(version);
    }

    #endregion
  }
}

/*
 * Runs an agent controller as a Windows service or console-hosted process and exposes it to local
 * clients over a named pipe. StartService parses and applies the command line, records a UTC start
 * time in the agent's settings, then creates the controller with a shared cancellation token,
 * attaches a continuation, opens the WCF host and only then starts the controller task. The
 * continuation and StopService share the _isStopping flag, so a controller that ends on its own
 * goes through one shutdown path. StopService cancels the token, waits for the task, then disposes
 * the controller, closes the host and disposes the token source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using System.ServiceProcess;
using System.Reflection;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Linq;
using System.Globalization;
using Ralnovex.Common.Utils;
using log4net.Filter;
using log4net.Repository.Hierarchy;
using Ralnovex.Agent.Framework;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.Modules;

namespace Ralnovex.Agent.Service
{
	public class AgentService : WindowsService
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private CancellationTokenSource _cancellationTokenSource;
		private AgentController _controller;
		private bool _isStopping;
		private ServiceHost _serviceHost;
		private System.ComponentModel.IContainer components = null;

		public AgentService()
		{
			InitializeComponent();

			// Replaces the name set in InitializeComponent with one built from the file version,
			// the same call the installer uses to register the service.
			ServiceName = ServiceInstallation.GetServiceName(AssemblyInformation.FileVersion);
		}

		protected override void StartService(string[] args)
		{
			AgentServiceCommandLine commandLine;
			try
			{
				commandLine = Common.Utils.Parser.CommandLineParser.Parse<AgentServiceCommandLine>(args);
				commandLine.ProcessOptions();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Could not start agent controller. There was a problem with the command line or configuration:" + ex);
				log.Fatal("Could not start agent service. There was a problem with the command line or configuration." + ex);
				// Each failure path here calls StopService before rethrowing; at this point
				// nothing has been created yet, so it mainly sets _isStopping.
				StopService();
				throw;
			}

			log.Info("Starting Agent service");
			log.Debug(string.Join(" ", args));

			try
			{
				var settings = new AgentServiceSettings(AssemblyInformation.FileVersion);
				settings.LastStartDate = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc);
			}
			catch (Exception ex)
			{
				log.Fatal("Could not start agent controller. Unable to write last start date to registry:", ex);
				StopService();
				throw;
			}

			try
			{
				_cancellationTokenSource = new CancellationTokenSource();
				_controller = AgentController.Create(commandLine, _cancellationTokenSource.Token);
				// The continuation is registered before the task is started, so even a controller
				// that finishes or faults at once reaches OnServiceExiting.
				_controller.Task.ContinueWith(componentTask => OnServiceExiting());
				_serviceHost = HostWcfService(_controller);
				_controller.Task.Start();

				log.Info("Started Agent service.");
			}
			catch (Exception ex)
			{
				log.Fatal("Could not start agent controller.", ex);
				StopService();
				throw;
			}
		}

		private static ServiceEndpoint CreateNetNamedPipeEndpoint()
		{
			// Streamed transfer avoids buffering whole message bodies, and putting the file
			// version in the pipe address gives each installed version its own endpoint.
			var binding = new NetNamedPipeBinding { TransferMode = TransferMode.Streamed };
			var contract = ContractDescription.GetContract(typeof(IAgentController));
			var address = new EndpointAddress(string.Format(
				CultureInfo.InvariantCulture,
				"net.pipe://localhost/agentcontroller/{0}",
				AssemblyInformation.FileVersion));

			var endpoint = new ServiceEndpoint(
				contract,
				binding,
				address);

			return endpoint;
		}

		private static ServiceHost HostWcfService(AgentController agentController)
		{
			var endpoint = CreateNetNamedPipeEndpoint();
			var serviceHost = new ServiceHost(agentController);
			serviceHost.AddServiceEndpoint(endpoint);
			serviceHost.Open();
			return serviceHost;
		}

		private void OnServiceExiting()
		{
			// If StopService started the shutdown, the flag is already set and nothing happens.
			// Otherwise a console host stops directly, while a real service goes through
			// ServiceBase.Stop so the service manager runs its own stop path.
			if (!_isStopping)
			{
				if (IsConsoleHosted)
				{
					StopService();
				}
				else
				{
					Stop();
				}
			}
		}

		protected override void StopService()
		{
			// Makes StopService run once; a later call, such as one reached through Stop after
			// OnServiceExiting, returns at once.
			if (_isStopping)
			{
				return;
			}
			_isStopping = true;
			if (_cancellationTokenSource != null)
			{
				try
				{
					_cancellationTokenSource.Cancel();
				}
				catch (Exception ex)
				{
					log.Fatal("Could not stop agent controller.", ex);
				}
			}

			if (_controller != null)
			{
				try
				{
					using (var timeoutCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(5)))
					{
						// Waits in 10-second slices and asks the service manager for 11 more
						// seconds after each unfinished slice. After 5 minutes in total, the
						// timeout token throws OperationCanceledException, which the general
						// handler below logs.
						while (!_controller.Task.Wait(TimeSpan.FromSeconds(10)))
						{
							timeoutCancellationTokenSource.Token.ThrowIfCancellationRequested();
							log.Debug("Agent service has not stopped, requesting additional time from service manager.");
							if (!IsConsoleHosted)
							{
								RequestAdditionalTime((int)TimeSpan.FromSeconds(11).TotalMilliseconds);
							}
						}
					}
				}
				catch (AggregateException ex)
				{
					// Task.Wait wraps the controller's failures in AggregateException.
					// Cancellation is the expected result of the Cancel call above, so only other
					// exceptions are logged.
					if (ex.Flatten().InnerExceptions.Any(exception => !(exception is OperationCanceledException)))
					{
						log.Fatal("Exceptions waiting for agent controller to cancel.", ex);
					}
				}
				catch (Exception ex)
				{
					log.Fatal("Unexpected error shutting down", ex);
				}
				finally
				{
					// Runs even when the wait timed out or failed, so the controller is always
					// released and cleared.
					_controller.Dispose();
					_controller = null;
				}

				log.Info("Stopped Agent service.");
			}

			if (_serviceHost != null)
			{
				_serviceHost.Close();
			}
			if (_cancellationTokenSource != null)
			{
				_cancellationTokenSource.Dispose();
				_cancellationTokenSource = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Fields that StopService already cleared are null here and are skipped.
			if (disposing)
			{
				if (_controller != null)
				{
					_controller.Dispose();
				}
				if (_cancellationTokenSource != null)
				{
					_cancellationTokenSource.Dispose();
				}
				if (_serviceHost != null)
				{
					_serviceHost.Close();
				}
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ServiceName = "AgentService";
		}
		#endregion
	}
}

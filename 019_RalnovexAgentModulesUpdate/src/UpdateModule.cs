/*
 * Handle dispatches incoming envelopes by destination action, sending either agent information or
 * package updates, and every reply leaves through the router from the ModuleContext. Initialize
 * must run first, and only once. It stores the context, uninstalls a superseded version on
 * upgrade, removes conflicting or listed modules under a machine-wide mutex, and starts a
 * background reporting loop. Updates run one package at a time: download by URI scheme, check name
 * and version, install, report an UpdateCompletedMessage, then delete the download. Wait blocks
 * until the reporting loop ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using Ralnovex.Agent.Adapters.Microsoft.Deployment;
using Ralnovex.Agent.Adapters.Microsoft.Win32;
using Ralnovex.Agent.Framework;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.Modules.Messages;
using Ralnovex.Agent.Framework.Routers;
using Ralnovex.Agent.Modules.Update.Messages;
using Ralnovex.Agent.Messaging;
using Ralnovex.Common.Utils;
using Ralnovex.Common.Utils.Adapters;
using Ralnovex.Common.Utils.Adapters.Diagnostics;
using Ralnovex.Common.Utils.Adapters.ServiceProcess;
using WixToolset.Dtf.WindowsInstaller;
using ServiceProcess = System.ServiceProcess;

namespace Ralnovex.Agent.Modules.Update
{
	[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "All exceptions need to be caught to be reported in the sent message.")]
	public sealed class UpdateModule : IAgentModule, IMessageHandler
	{
		/// <summary>
		/// Relative folder, joined to the temp path in the public constructor, that becomes the
		/// download root.
		/// </summary>
		private static readonly string downloadPath = @"belvoLio\Ralnovex\Agent\Downloads";
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Null until Initialize. Handle refuses messages while it is null, and the reporting,
		/// cleanup and reply methods read its ModuleName and RouterManager.
		/// </summary>
		private ModuleContext moduleContext;
		/// <summary>
		/// The reporting loop started by Initialize; Wait blocks on it.
		/// </summary>
		private Task agentInformationTask;
		private readonly IDownloadStrategyFactory downloadStrategyFactory;
		private readonly IFrameworkInstallerFactory frameworkInstallerFactory;
		private readonly IPackageUpdaterFactory packageUpdaterFactory;
		private readonly IServiceInstallationRepository serviceInstallationRepository;
		private readonly IServiceControllerFactory serviceControllerFactory;

		/// <summary>
		/// Builds the concrete collaborators, with downloads stored under the temp folder joined
		/// with downloadPath. agentName is passed only to PackageUpdaterFactory.
		/// </summary>
		public UpdateModule(AgentName agentName)
			: this
			(
				new DownloadStrategyFactory(Path.Combine(Path.GetTempPath(), downloadPath)),
				new PackageUpdaterFactory(agentName),
				new ServiceInstallationRepository(new ProductInstallationFactory()),
				new ServiceControllerFactory(),
				new FrameworkInstallerFactory
				(
					new EnvironmentAdapter(),
					new ProcessFactory(),
					new Computer(),
					new RegistryAdapter()
				)
			)
		{
		}

		/// <summary>
		/// Takes every collaborator explicitly; any null argument throws ArgumentNullException
		/// before any field is set.
		/// </summary>
		internal UpdateModule(IDownloadStrategyFactory downloadStrategyFactory, IPackageUpdaterFactory packageUpdaterFactory, IServiceInstallationRepository serviceInstallationRepository, IServiceControllerFactory serviceControllerFactory, IFrameworkInstallerFactory frameworkInstallerFactory)
		{
			if (packageUpdaterFactory == null) throw new ArgumentNullException("packageUpdaterFactory");
			if (downloadStrategyFactory == null) throw new ArgumentNullException("downloadStrategyFactory");
			if (serviceInstallationRepository == null) throw new ArgumentNullException("serviceInstallationRepository");
			if (serviceControllerFactory == null) throw new ArgumentNullException("serviceControllerFactory");
			if (frameworkInstallerFactory == null) throw new ArgumentNullException("frameworkInstallerFactory");
			this.packageUpdaterFactory = packageUpdaterFactory;
			this.downloadStrategyFactory = downloadStrategyFactory;
			this.serviceInstallationRepository = serviceInstallationRepository;
			this.serviceControllerFactory = serviceControllerFactory;
			this.frameworkInstallerFactory = frameworkInstallerFactory;
		}

		public void Handle(IMessageEnvelope message, CancellationToken cancellationToken)
		{
			if (message == null) throw new ArgumentNullException("message");

			if (moduleContext == null) throw new InvalidOperationException("Module has not been initialized.");

			log.DebugFormat("Received message {0} -> {1}", message.Header.Source, message.Header.Destination);

			// Routing compares the destination action with a message class's simple name, such as
			// "UpdateMessage". A missing action, or any other name, throws
			// ProtocolViolationException.
			if (message.Header.Destination.Action == null)
			{
				throw new ProtocolViolationException("Incoming message does not have a destination action.");
			}
			if (message.Header.Destination.Action == typeof(AgentInformationRequest).Name)
			{
				HandleAgentInformationRequest(message, cancellationToken);
				return;
			}
			if (message.Header.Destination.Action == typeof(UpdateMessage).Name)
			{
				HandleUpdateMessage(message, cancellationToken);
				return;
			}
			throw new ProtocolViolationException("Message type not recognized: " + message.Header.Identifier);
		}

		public void Initialize(ModuleContext context)
		{
			if (context == null) throw new ArgumentNullException("context");
			// A second call throws. The context is stored before anything else because Uninstall,
			// CleanupOldModules and the reporting loop all read it.
			if (moduleContext != null) throw new InvalidOperationException("Module has already been initialized.");

			moduleContext = context;

			if (moduleContext.IsUpgrade)
			{
				// The previous version is rebuilt from this module's name plus UpgradeFrom and
				// uninstalled before the general cleanup runs.
				ModuleName module = new ModuleName(moduleContext.ModuleName.Name, moduleContext.UpgradeFrom);
				Uninstall(module, moduleContext.CancellationToken);
			}

			CleanupOldModules(context.CancellationToken);
			// Not awaited, so the loop keeps running after Initialize returns, until the context
			// token is cancelled.
			agentInformationTask = SendAgentInformationAsync(context.CancellationToken);
		}

		/// <summary>
		/// Combines the controller's freshly refreshed state with the last start date kept in
		/// ServiceSettings for that name and version.
		/// </summary>
		private ServiceStatus GetServiceStatus(ServiceInstallation service)
		{
			try
			{
				ServiceProcess.ServiceControllerStatus controllerStatus;
				using(IServiceController controller = serviceControllerFactory.Create(service.ServiceName))
				{
					controller.Refresh();
					controllerStatus = controller.Status;
				}
				ServiceSettings settings = new ServiceSettings(service.Name, service.Version);
				return new ServiceStatus(controllerStatus, settings.LastStartDate);
			}
			catch (InvalidOperationException)
			{
				// An InvalidOperationException from the controller or the settings is reported as
				// Stopped with DateTime.MinValue, so one unreadable service does not fail the
				// whole report.
				return new ServiceStatus(ServiceProcess.ServiceControllerStatus.Stopped, DateTime.MinValue);
			}
		}

		private void HandleAgentInformationRequest(IMessageEnvelope request, CancellationToken cancellationToken)
		{
			// The reply goes to any gateway, addressed to the requesting module with the
			// AgentInformationResponse action.
			AgentUri destination = AgentUri.CreateGatewayUri(GatewayName.Any, request.Header.Source.ModuleName, typeof(AgentInformationResponse).Name);
			SendAgentInformation(destination, cancellationToken);
		}

		private void HandleUpdateMessage(IMessageEnvelope request, CancellationToken cancellationToken)
		{
			var factory = MessageEnvelopeFactory.Default;
			// Deserialized before the try, so if reading fails the final agent information is not
			// sent.
			UpdateMessage input = factory.ReadContentAs<UpdateMessage>(request);
			try
			{
				// Wait wraps exceptions in AggregateException; a rethrown cancellation from
				// UpdateAsync ends the loop and skips the remaining packages.
				foreach (Package package in input.Packages)
				{
					// Wait for each package to be updated.  This keeps the gateway from
					// sending new updates while another is already being installed.
					UpdateAsync(request, package, input.Timeout, cancellationToken).Wait();
				}
			}
			finally
			{
				// Runs after success, failure or cancellation alike, and uses
				// CancellationToken.None so the refreshed list still reaches the requester.
				HandleAgentInformationRequest(request, CancellationToken.None);
			}
		}

		[SuppressMessage("Microsoft.Usage", "CA2202:DoNotDisposeObjectsMultipleTimes", Justification = "Ignore exception thrown if already disposed.")]
		private void SendAgentInformation(AgentUri destination, CancellationToken cancellationToken)
		{
			// A new installer for each request, used here only for CurrentRelease.
			IFrameworkInstaller frameworkInstaller = frameworkInstallerFactory.Create();
			SendAgentInformation(destination, frameworkInstaller, null, cancellationToken);
		}

		[SuppressMessage("Microsoft.Usage", "CA2202:DoNotDisposeObjectsMultipleTimes", Justification = "Ignore exception thrown if already disposed.")]
		private void SendAgentInformation(AgentUri destination, IFrameworkInstaller frameworkInstaller, TimeSpan? timeToLive, CancellationToken cancellationToken)
		{
			List<ServiceInformation> serviceInformation = new List<ServiceInformation>();
			// Checking the token after each service lets a long listing stop between entries.
			IEnumerable<ServiceInstallation> services = serviceInstallationRepository.Read(false, AgentServiceTypes.Agent | AgentServiceTypes.Module, cancellationToken);
			bool currentServiceFound = false;

			log.Info("Sending agent service information:");
			foreach (ServiceInstallation service in services)
			{
				ServiceStatus status = GetServiceStatus(service);
				ServiceInformation information = new ServiceInformation(service, status);

				// Matched by name only, so any installed version of this module counts.
				if (information.Installation.Name == moduleContext.ModuleName.Name)
				{
					currentServiceFound = true;
				}

				log.InfoFormat("{0} {1}", information.Installation.Name, information.Installation.Version);

				serviceInformation.Add(information);

				cancellationToken.ThrowIfCancellationRequested();
			}

			// If the module is not currently installed because it is running a test version, fake it
			if (!currentServiceFound)
			{
				DateTime startDate = DateTime.UtcNow;
				Assembly assembly = Assembly.GetEntryAssembly();
				// GetEntryAssembly can return null; both paths then become "unknown".
				string location = (assembly != null ? assembly.Location : "unknown");
				ServiceStatus status = new ServiceStatus(ServiceProcess.ServiceControllerStatus.Running, startDate);
				serviceInformation.Add
				(
					new ServiceInformation
					(
						new ServiceInstallation(moduleContext.ModuleName.Name, moduleContext.ModuleName.Version, startDate, location, location),
						status
					)
				);
			}

			int release = frameworkInstaller.CurrentRelease;
			AgentInformationResponse response = new AgentInformationResponse(serviceInformation, release);
			IMessageEnvelope responseEnvelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(response);
			responseEnvelope.Header.Destination = destination;
			// Null for on-demand replies. The loop passes its current interval, so each report
			// lapses when the next one is due.
			responseEnvelope.Header.TimeToLive = timeToLive;

			IMessageRouter router = moduleContext.RouterManager.GetRouter(responseEnvelope);
			// RouteAsync's task is not awaited; this method returns once routing has been started.
			router.RouteAsync(responseEnvelope);
		}

		private async Task SendAgentInformationAsync(CancellationToken cancellationToken)
		{
			// Unsolicited reports go to any gateway under this module's own name.
			AgentUri destination = AgentUri.CreateGatewayUri(GatewayName.Any, moduleContext.ModuleName, typeof(AgentInformationResponse).Name);
			TimeSpan interval = TimeSpan.FromMinutes(1);
			int count = 0;

			// A single installer is shared by every iteration of the loop.
			IFrameworkInstaller frameworkInstaller = frameworkInstallerFactory.Create();

			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					// Send failures are logged and the loop continues; only cancellation ends it.
					SendAgentInformation(destination, frameworkInstaller, interval, cancellationToken);
				}
				catch (Exception exception)
				{
					log.Error("Could not send agent information.", exception);
				}

				// Task.Delay throws when the token is cancelled during the wait, ending the task
				// as cancelled.
				await Task.Delay(interval, cancellationToken);

				// Trace: count goes from 0 to 4 over the first four waits. After the fifth
				// one-minute wait the interval becomes five minutes. Reports therefore go out at
				// minutes 0 through 5, then at 10, 15 and so on, and count stays at 4.
				if (count == 4)
				{
					interval = TimeSpan.FromMinutes(5);
				}
				else
				{
					++count;
				}
			}

			// Reached only when the loop condition sees cancellation between sends; this ends the
			// task as cancelled rather than completed.
			cancellationToken.ThrowIfCancellationRequested();
		}

		private void SendUpdateCompletedMessage(IMessageEnvelope request, Package package, Exception exception)
		{
			string error;
			// An InstallerException's text includes its error code and Windows Installer error
			// record. A null exception yields a null error, which the message reports as success.
			InstallerException installerException = exception as InstallerException;

			if (installerException != null)
			{
				Record record = installerException.GetErrorRecord();
				error = string.Format(CultureInfo.InvariantCulture, "Error installing package ({0}) {1}\n{2}", installerException.ErrorCode, installerException, record);
			}
			else
			{
				error = (exception != null) ? exception.ToString() : null;
			}
			SendUpdateCompletedMessage(request, package, error);
		}

		private void SendUpdateCompletedMessage(IMessageEnvelope request, Package package, string error)
		{
			UpdateCompletedMessage response = new UpdateCompletedMessage(package, error);
			IMessageEnvelope responseEnvelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(response);

			// The result goes back to the gateway named after the request's source host, not to
			// any gateway.
			GatewayName gatewayName = new GatewayName(request.Header.Source.HostName.Name);
			responseEnvelope.Header.Destination = AgentUri.CreateGatewayUri(gatewayName, moduleContext.ModuleName, response.GetType().Name);
			// Lets the sender match this result to its UpdateMessage.
			responseEnvelope.Header.CorrelationIdentifier = request.Header.Identifier;

			IMessageRouter router = moduleContext.RouterManager.GetRouter(responseEnvelope);
			router.RouteAsync(responseEnvelope);
		}

		private async Task UpdateAsync(IMessageEnvelope request, Package package, UpdateTimeout timeout, CancellationToken cancellationToken)
		{
			try
			{
				// The URI scheme picks the strategy. The strategy is disposed only after the inner
				// finally has deleted the temporary files.
				using (IDownloadStrategy downloadStrategy = downloadStrategyFactory.Create(package.Uri.Scheme))
				{
					try
					{
						// The download is bounded by timeout.Download as well as by the caller's
						// token.
						string filePath = await downloadStrategy.DownloadAsync(package.Uri, timeout.Download, cancellationToken);

						IPackageUpdater packageUpdater = packageUpdaterFactory.Create(filePath);

						if (package.Module == null)
						{
							package = new Package(package.Uri, new ModuleName(packageUpdater.ProductName, packageUpdater.NewVersion));
						}

						// A name or version that differs from the request throws
						// FrameworkException before anything is installed; the catch below reports
						// its message.
						if (package.Module.Name != packageUpdater.ProductName)
						{
							throw new FrameworkException(string.Format(CultureInfo.InvariantCulture, "The downloaded package name '{0}' does not match the package name specified in the request: '{1}'.", packageUpdater.ProductName, package.Module.Name));
						}

						if (package.Module.Version != packageUpdater.NewVersion)
						{
							throw new FrameworkException(string.Format(CultureInfo.InvariantCulture, "The downloaded package version '{0}' does not match the package version specified in the request: '{1}'.", packageUpdater.NewVersion, package.Module.Version));
						}

						packageUpdater.Update(timeout, cancellationToken);

						// Success is reported only after Update returns without throwing.
						SendUpdateCompletedMessage(request, package, (Exception)null);
					}
					finally
					{
						log.InfoFormat("Deleting temporary files for package '{0}'", package);

						// Runs on success and on failure; a false return is only logged.
						if (!downloadStrategy.Delete(package.Uri))
						{
							log.WarnFormat("Failed to delete temporary files for package '{0}'", package);
						}
					}
				}
			}
			catch (DownloadException downloadStrategyDownloadException)
			{
				// An inner message, when present, is appended on a new line in parentheses, for
				// example "Download failed\n(Timeout)".
				string errorMessage = (downloadStrategyDownloadException.InnerException == null) ? downloadStrategyDownloadException.Message : string.Format(CultureInfo.InvariantCulture, "{0}\n({1})", downloadStrategyDownloadException.Message, downloadStrategyDownloadException.InnerException.Message);
				SendUpdateCompletedMessage(request, package, errorMessage);
			}
			catch (FrameworkException frameworkException)
			{
				// Also covers UpdateVersionException, which derives from FrameworkException; only
				// the message is reported, without a stack trace.
				SendUpdateCompletedMessage(request, package, frameworkException.Message);
			}
			catch (NotSupportedException notSupportedException)
			{
				SendUpdateCompletedMessage(request, package, notSupportedException.Message);
			}
			catch (InstallerException installerException)
			{
				SendUpdateCompletedMessage(request, package, installerException);
			}
			catch (OperationCanceledException operationCanceledException)
			{
				// Cancellation of the caller's token is rethrown so that HandleUpdateMessage
				// stops. Any other OperationCanceledException is reported as a timeout.
				if (cancellationToken.IsCancellationRequested)
				{
					log.Info("Update was explicitly cancelled.");
					throw;
				}
				SendUpdateCompletedMessage(request, package, "Timed out installing the package - " + operationCanceledException.Message);
			}
			catch (Exception exception)
			{
				// Any remaining exception is reported with its full ToString text.
				SendUpdateCompletedMessage(request, package, exception);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Catches all errors.")]
		public void Wait()
		{
			// Nothing to wait for if Initialize has not started the loop.
			if (agentInformationTask == null)
			{
				return;
			}
			
			try
			{
				agentInformationTask.Wait();
			}
			catch (AggregateException aggregateException)
			{
				// Cancellation is the expected way for the loop to end, so only aggregates holding
				// some other exception are logged; nothing is rethrown.
				if (aggregateException.Flatten().InnerExceptions.Any(exception => !(exception is OperationCanceledException)))
				{
					log.Error("Exceptions waiting for agent controller to cancel.", aggregateException);
				}
			}
		}

		private void CleanupOldModules(CancellationToken cancellationToken)
		{
			bool createdNew;
			// The Global prefix makes the mutex visible across sessions, so cleanup runs in only
			// one process at a time.
			Mutex cleanupMutex = new Mutex(false, @"Global\UpdateModuleCleanup", out createdNew);

			using (cleanupMutex)
			{
				// Blocks with no timeout until any other holder releases the mutex.
				cleanupMutex.WaitOne();

				try
				{
					// Each conflicting installation is uninstalled unless its ModuleName equals
					// this running module's.
					IEnumerable<ServiceInstallation> conflicts = serviceInstallationRepository.ReadConflicts(AgentServiceTypes.Agent | AgentServiceTypes.Module, cancellationToken);
					foreach (ServiceInstallation conflict in conflicts)
					{
						log.InfoFormat("Found conflicting module: {0} {1}", conflict.Name, conflict.Version);

						ModuleName module = new ModuleName(conflict.Name, conflict.Version);
						if (module != moduleContext.ModuleName)
						{
							Uninstall(module, cancellationToken);
						}
					}

					IEnumerable<ServiceInstallation> installations = serviceInstallationRepository.Read(false, AgentServiceTypes.Module, cancellationToken);
					foreach (ServiceInstallation installation in installations)
					{
						ModuleName module = new ModuleName(installation.Name, installation.Version);
						string productName = module.Name;
						// Modules with these three names are uninstalled whenever found, whatever
						// their version.
						if (productName == "Relay" || productName == "UCVisibility" || productName == "Http")
						{
							Uninstall(module, cancellationToken);
						}
					}
				}
				finally
				{
					// Released in finally so an error while reading or uninstalling cannot leave
					// other processes blocked in WaitOne.
					cleanupMutex.ReleaseMutex();
				}
			}
		}

		private void Uninstall(ModuleName module, CancellationToken cancellationToken)
		{
			// The one-minute limit is linked with the caller's token, and whichever fires first
			// cancels the uninstall. For example, an uninstall that hangs with no outside cancel
			// stops after one minute.
			using (CancellationTokenSource timeoutCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(1)))
			using (CancellationTokenSource cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCancellationTokenSource.Token))
			{
				try
				{
					log.InfoFormat("Uninstalling {0}", module);
					IPackageUninstaller packageUninstaller = packageUpdaterFactory.CreateUninstaller(module);
					packageUninstaller.Uninstall(cancellationTokenSource.Token);
				}
				catch (Exception exception)
				{
					// Logged and swallowed, so one failed uninstall does not stop Initialize or
					// the rest of the cleanup.
					log.ErrorFormat("Error uninstalling module {0}: {1}", module, exception);
				}
			}
		}
	}
}

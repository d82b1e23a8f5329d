/*
 * Builds and runs the agent's core. A static factory reads configuration, applies or checks the
 * activation code, writes the agent name to the registry, then opens MSMQ senders and receivers
 * and wires them into a message broker, a module controller and a gateway dispatcher that share
 * one linked cancellation source. RunAsync starts all three tasks and waits for the first to
 * finish. If shutdown was not already requested it cancels the rest, then waits for all of them to
 * exit and may stop modules. Gateway responses raise an event that updates the display name
 * returned by GetStatus and the instance value kept in the registry.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

using log4net;
using Microsoft.Win32;

using Ralnovex.Agent.Adapters.Microsoft.Deployment;
using Ralnovex.Agent.Adapters.Microsoft.Win32;
using Ralnovex.Agent.Framework;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.Gateway;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.Routers;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Messaging.Msmq;
using Ralnovex.Agent.Messaging.Serialisation;
using Ralnovex.Agent.Security;
using Ralnovex.Common.Messaging;
using Ralnovex.Common.Messaging.Admin.Credentials;
using Ralnovex.Common.Messaging.Msmq;
using Ralnovex.Common.Utils.Adapters.Configuration;

using HttpClient = System.Net.Http.HttpClient;
using MessageQueueErrorCode = System.Messaging.MessageQueueErrorCode;
using MessageQueueException = Ralnovex.Common.Messaging.MessageQueueException;

namespace Ralnovex.Agent.Service
{
	/// <summary>
	/// A single instance serves every service call, so GetStatus reads state from the same object
	/// that RunAsync drives.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	internal sealed class AgentController
		: ComponentTask, IAgentController
	{
		private const string registryPath = @"SOFTWARE\belvoLio\Ralnovex\Agent\Services\Agent";
		private static readonly ILog log = LogManager.GetLogger("AgentController");

		/// <summary>
		/// Guards agentDisplayName, which the response handler writes and GetStatus reads, possibly
		/// on different threads.
		/// </summary>
		private readonly object agentDisplayNameLock;

		private readonly AgentName agentName;

		private readonly IGatewayMessageDispatcher gatewayMessageDispatcher;

		private readonly IMessageBroker messageBroker;

		private readonly IModuleController moduleController;

		/// <summary>
		/// Cancelling this source stops the broker, module controller and dispatcher together,
		/// because Create gives each of them this source's token.
		/// </summary>
		private readonly CancellationTokenSource cancellationTokenSource;
		/// <summary>
		/// Set from the x-agent-name header of gateway responses; stays null until the first
		/// response carrying that header.
		/// </summary>
		private string agentDisplayName;
		/// <summary>
		/// Last instance value written to the registry; it starts null, so the first non-null
		/// x-agent-instance header seen is written.
		/// </summary>
		private string agentInstance;

		internal AgentController(AgentName agentName, IMessageBroker messageBroker, IModuleController moduleController,
			IGatewayMessageDispatcher gatewayMessageDispatcher, CancellationTokenSource cancellationTokenSource)
			: base(cancellationTokenSource.Token)
		{
			this.agentName = agentName ?? throw new ArgumentNullException(nameof(agentName));
			this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
			this.moduleController = moduleController ?? throw new ArgumentNullException(nameof(moduleController));
			this.gatewayMessageDispatcher =
				gatewayMessageDispatcher ?? throw new ArgumentNullException(nameof(gatewayMessageDispatcher));
			this.cancellationTokenSource = cancellationTokenSource;
			agentDisplayNameLock = new object();

			// Subscribed here and unsubscribed in Dispose.
			this.gatewayMessageDispatcher.ResponseReceived += GatewayMessageDispatcher_ResponseReceived;
		}

		/// <summary>
		/// Resolves configuration and agent identity, then hands off to the overload that builds
		/// the components, passing the caller's token on to be linked there.
		/// </summary>
		public static AgentController Create(AgentServiceCommandLine commandLine, CancellationToken cancellationToken)
		{
			if (log.IsInfoEnabled)
			{
				var version = AssemblyInformation.FileVersion;
				log.InfoFormat("Ralnovex Agent {0}", version);
			}

			var configurationFactory = new ConfigurationFactory();
			var configurationProvider = configurationFactory.Create(ConfigurationUserLevel.None);
			var gatewaySection = configurationProvider.GetSection<GatewayConfigurationSection>();
			var agentSection = configurationProvider.GetSection<AgentConfigurationSection>();
			var repository = new ServiceInstallationRepository(new ProductInstallationFactory());
			var registry = new RegistryAdapter();

			// With an activation code, the name and credentials are replaced from the code;
			// without one, stored credentials must already exist and the configured name is
			// rewritten to the registry.
			if (commandLine.HasActivationCode)
			{
				log.Info("A new activation code has been provided. Resetting credentials.");
				ResetActivationCode(commandLine, agentSection, gatewaySection, registry);
				// Saved so that the next start without the switch finds the name and credentials.
				configurationProvider.Save();
			}
			else
			{
				// Startup fails here when no activation code has ever been stored.
				if (gatewaySection.Credentials == null)
				{
					throw new ConfigurationErrorsException(
						"The activation code has not been set. Set it using the service controller, or using the /activationcode [code] command line switch.");
				}

				WriteAgentName(agentSection.AgentName, agentSection, registry);
			}

			return Create(gatewaySection, agentSection, commandLine, repository, cancellationToken);
		}

		public static AgentController Create(GatewayConfigurationSection gatewaySection,
			AgentConfigurationSection agentSection, AgentServiceCommandLine commandLine,
			IServiceInstallationRepository serviceRepository, CancellationToken cancellationToken)
		{
			if (gatewaySection == null)
			{
				throw new ArgumentNullException(nameof(gatewaySection));
			}

			if (agentSection == null)
			{
				throw new ArgumentNullException(nameof(agentSection));
			}

			if (commandLine == null)
			{
				throw new ArgumentNullException(nameof(commandLine));
			}

			if (serviceRepository == null)
			{
				throw new ArgumentNullException(nameof(serviceRepository));
			}

			// Linking gives a source this controller can cancel itself without cancelling the
			// caller's token, while still observing the caller's cancellation.
			var cancellationTokenSource =
				CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, CancellationToken.None);

			var msmqFactory = MsmqFactory.Default;
			var messageSerialiser = MessageEnvelopeMsmqSerialiser.Instance;
			var localPathBuilder = MsmqPathBuilderFactory.Agent.GetMessageQueuePathBuilder(false);
			// Both the ack/nack sender and the broker's receiver are opened on the Broker path.
			var ackNackSender =
				msmqFactory.OpenSender(localPathBuilder.GetMessageQueuePath(AgentQueue.Broker), messageSerialiser);
			var messageReceiver =
				msmqFactory.OpenReceiver(localPathBuilder.GetMessageQueuePath(AgentQueue.Broker), messageSerialiser);
			var updateReceiver =
				msmqFactory.OpenReceiver(localPathBuilder.GetMessageQueuePath(AgentQueue.DeadLetter), messageSerialiser);
			var requestReceiver =
				msmqFactory.OpenReceiver(localPathBuilder.GetMessageQueuePath(AgentQueue.Poison), messageSerialiser);
			var controlReceiver =
				msmqFactory.OpenReceiver(localPathBuilder.GetMessageQueuePath(AgentQueue.ModuleController), messageSerialiser);
			var eventReceiver =
				msmqFactory.OpenReceiver(localPathBuilder.GetMessageQueuePath(AgentQueue.Gateway), messageSerialiser);
			// The dispatcher's forward receiver and the resolver's event receiver are separate
			// receivers on the same Gateway path.
			var forwardReceiver =
				msmqFactory.OpenReceiver(localPathBuilder.GetMessageQueuePath(AgentQueue.Gateway), messageSerialiser);
			// The resolver receives the Gateway-path receiver, the DeadLetter-path receiver, the
			// agent path builder factory and the MSMQ factory.
			IQueueResolver queueResolver = new AgentQueueResolver(eventReceiver, updateReceiver,
				MsmqPathBuilderFactory.Agent, msmqFactory);

			IMessageBroker messageBroker =
				new MessageBroker(messageReceiver, queueResolver, cancellationTokenSource.Token);
			IModuleController moduleController = new ModuleController(agentSection.AgentName, serviceRepository,
				agentSection.ModuleBehavior, controlReceiver, commandLine, cancellationTokenSource.Token);
			// The dispatcher gets the Broker-path sender, the second Gateway-path receiver and the
			// Poison-path receiver, all tied to the linked token.
			IGatewayMessageDispatcher gatewayMessageDispatcher =
				new GatewayMessageDispatcher(gatewaySection, ackNackSender, forwardReceiver, requestReceiver,
					agentSection.AgentName, cancellationTokenSource.Token);

			return new AgentController(agentSection.AgentName, messageBroker, moduleController,
				gatewayMessageDispatcher, cancellationTokenSource);
		}

		/// <summary>
		/// Takes the same lock as the response handler so the latest display name is seen.
		/// </summary>
		public AgentStatus GetStatus()
		{
			lock (agentDisplayNameLock)
			{
				return new AgentStatus(agentName, agentDisplayName, gatewayMessageDispatcher.LastStatus,
					gatewayMessageDispatcher.ServerAddress);
			}
		}

		protected override async Task RunAsync()
		{
			var expectedTermination = false;

			log.Info("Starting agent controller.");

			// Start is called on each component task, so they must not be running yet; starting an
			// already started task throws InvalidOperationException.
			messageBroker.Task.Start();
			moduleController.Task.Start();
			gatewayMessageDispatcher.Task.Start();

			log.Info("Started agent controller.");

			try
			{
				// Any one component finishing, for whatever reason, ends normal operation of the
				// agent.
				var completedTask = await Task.WhenAny(messageBroker.Task, moduleController.Task,
					gatewayMessageDispatcher.Task);

				if (log.IsInfoEnabled)
				{
					log.InfoFormat("Core task exited: {0}", GetTaskName(completedTask));
					log.InfoFormat("IsCancellationRequested: {0}", CancellationToken.IsCancellationRequested);

					LogTasks();
				}

				// A cancellation already requested marks a planned shutdown; otherwise one task
				// ended on its own and the others are cancelled so WhenAll can complete.
				expectedTermination = cancellationTokenSource.IsCancellationRequested;

				if (!expectedTermination)
				{
					log.InfoFormat("Cancelling remaining tasks.");
					cancellationTokenSource.Cancel();
				}

				log.InfoFormat("Waiting for all tasks to exit.");
				// WhenAll rethrows a fault or cancellation from any of the tasks, which reaches
				// the catch below.
				await Task.WhenAll(messageBroker.Task, moduleController.Task, gatewayMessageDispatcher.Task);
			}
			catch (Exception ex)
			{
				// During a requested shutdown the exception is logged at info level and replaced
				// by an OperationCanceledException for the caller; any other exception is logged
				// as an error and rethrown.
				if (cancellationTokenSource.IsCancellationRequested)
				{
					log.Info("Agent controller cancelled.", ex);
					cancellationTokenSource.Token.ThrowIfCancellationRequested();
				}

				log.Error("Error in agent controller.", ex);
				throw;
			}
			finally
			{
				log.InfoFormat("All tasks exited: ");
				LogTasks();

				// Modules are stopped only after a planned shutdown and only when the settings
				// allow it; if a task ended on its own or an error came before the check above,
				// modules keep running.
				var serviceSettings = new AgentServiceSettings(AssemblyInformation.FileVersion);
				log.InfoFormat("StopModules: {0}", serviceSettings.StopModules);

				if (expectedTermination && serviceSettings.StopModules)
				{
					StopModules();
				}

				log.Info("Agent controller task exiting.");
			}
		}

		/// <summary>
		/// Base disposal runs first, then the three components are disposed and the response
		/// handler is detached.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				log.Debug("Disposing agent controller.");

				messageBroker.Dispose();
				moduleController.Dispose();
				gatewayMessageDispatcher.Dispose();
				gatewayMessageDispatcher.ResponseReceived -= GatewayMessageDispatcher_ResponseReceived;

				log.Debug("Disposed agent controller.");
			}
		}

		/// <summary>
		/// Purges the Broker-path queue, the queue the broker receives from and the ack/nack sender
		/// writes to.
		/// </summary>
		private static void ClearQueues()
		{
			var queueFactory = MsmqFactory.Default;
			var pathBuilderFactory = MsmqPathBuilderFactory.Agent;
			var ackNackPath = pathBuilderFactory.GetMessageQueuePathBuilder(false).GetMessageQueuePath(AgentQueue.Broker);

			PurgeQueue(queueFactory, ackNackPath);
		}

		/// <summary>
		/// Matches the task by reference against the three component tasks; any other task is
		/// reported as Unknown.
		/// </summary>
		private string GetTaskName(Task task)
		{
			if (task == messageBroker.Task)
			{
				return "MessageBroker";
			}

			if (task == moduleController.Task)
			{
				return "ModuleController";
			}

			if (task == gatewayMessageDispatcher.Task)
			{
				return "GatewayMessageDispatcher";
			}

			return "Unknown";
		}

		private void LogTasks()
		{
			log.Info(new string('-', 30));
			LogTask(messageBroker.Task);
			LogTask(moduleController.Task);
			LogTask(gatewayMessageDispatcher.Task);
		}

		/// <summary>
		/// Logs the status and, for a faulted task, its aggregated exception, followed by a
		/// separator line.
		/// </summary>
		private void LogTask(Task task)
		{
			var taskName = GetTaskName(task);
			log.InfoFormat("{0} task status: {1}", taskName, task.Status);

			if (task.IsFaulted)
			{
				log.InfoFormat("{0} task exception: {1}", taskName, task.Exception);
			}

			log.Info(new string('-', 30));
		}

		/// <summary>
		/// A queue that does not exist is treated as nothing to purge; every other queue error is
		/// rethrown.
		/// </summary>
		private static void PurgeQueue(IMessageQueueFactory<MsmqMessageHandle> queueFactory, string path)
		{
			try
			{
				queueFactory.PurgeQueue(path, true);
			}
			catch (MessageQueueException ex)
			{
				if (ex.ErrorCode == MessageQueueErrorCode.QueueNotFound)
				{
					return;
				}

				throw;
			}
		}

		/// <summary>
		/// Derives the agent name from the parsed code and stores credentials built from the code
		/// in the gateway section; saving the configuration is left to the caller.
		/// </summary>
		private static void ResetActivationCode(AgentServiceCommandLine commandLine,
			AgentConfigurationSection agentConfiguration, GatewayConfigurationSection gatewayConfiguration,
			IRegistry registry)
		{
			var credentials = new GatewayHmacCredentials();
			var activationCode = ActivationCode.Parse(commandLine.ActivationCode);
			var agentName = new AgentName(activationCode.AgentName);

			if (agentConfiguration.AgentName != agentName)
			{
				// The agent has a new activation code, so empty the queue to ensure messages from a previous DD and queued with
				// an old agent name will not block the new agent which has the right name.
				ClearQueues();
			}

			WriteAgentName(agentName, agentConfiguration, registry);

			agentConfiguration.AgentName = agentName;

			credentials.SetActivationCode(activationCode);

			// Credentials are wrapped in ProtectedCredentials before being placed in the
			// configuration section.
			gatewayConfiguration.Credentials = new ProtectedCredentials {ConfigurationValue = credentials};
		}

		/// <summary>
		/// Stores the gateway-reported instance as the Instance value under the agent's registry
		/// key; CreateSubKey opens the key or creates it if absent.
		/// </summary>
		private static void WriteAgentInstance(string server, IRegistry registry)
		{
			using var key = registry.LocalMachine.CreateSubKey(registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
			if (key == null)
			{
				throw new InvalidOperationException("Cannot set server address");
			}

			key.SetValue("Instance", server);
		}

		/// <summary>
		/// Sets the name on the configuration section in memory and writes it as the Name value
		/// under the same registry key as the instance.
		/// </summary>
		private static void WriteAgentName(AgentName agentName, AgentConfigurationSection agentConfiguration,
			IRegistry registry)
		{
			agentConfiguration.AgentName = agentName;

			using var key = registry.LocalMachine.CreateSubKey(registryPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
			if (key == null)
			{
				throw new InvalidOperationException("Cannot set agent name");
			}

			key.SetValue("Name", agentName);
		}

		/// <summary>
		/// Failures are logged and swallowed so the finally block in RunAsync can still finish.
		/// </summary>
		private void StopModules()
		{
			try
			{
				moduleController.StopModules();
			}
			catch (Exception ex)
			{
				log.Error("Error shutting down modules.", ex);
			}
		}

		/// <summary>
		/// Only the first value of each header is used; a response without a header leaves the
		/// matching state unchanged.
		/// </summary>
		private void GatewayMessageDispatcher_ResponseReceived(object sender, ResponseReceivedEventArgs e)
		{
			if (e.Response.Headers.TryGetValues("x-agent-name", out var agentNameValues))
			{
				var agentDisplayName = agentNameValues.First();

				lock (agentDisplayNameLock)
				{
					this.agentDisplayName = agentDisplayName;
				}
			}

			if (e.Response.Headers.TryGetValues("x-agent-instance", out var instanceValues))
			{
				var responseInstance = instanceValues.First();

				// The registry is written only when the instance changes, so repeated responses
				// with the same value do not rewrite it.
				if (responseInstance != agentInstance)
				{
					var registry = new RegistryAdapter();
					WriteAgentInstance(responseInstance, registry);

					agentInstance = responseInstance;
				}
			}
		}
	}
}

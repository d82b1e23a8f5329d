/*
 * Presents a Windows service and its agent in a control window, driven by a view and a model. A
 * long-running background task polls the model for agent and service status and pushes text and
 * button states to the view. The start, stop, restart and activation-code reset actions share one
 * pattern: show a pending state, await the model, turn a TimeoutException into a notification,
 * then re-read status. The polling task and the actions both call ReadStatus, so they share
 * lastStatus and initialized. Through lastStatus and initialized, UpdateServiceUi rewrites the
 * view only on its first write or when the status changes.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ralnovex.Agent.Framework;
using Ralnovex.Agent.Security;

namespace Ralnovex.Agent.Service.Controller
{
	public sealed class ServiceControllerPresenter : IServiceControllerPresenter, IResetActivationCodePresenter
	{
		/// <summary>
		/// Uses the default dialog factory and a ten-second poll interval.
		/// </summary>
		public ServiceControllerPresenter( IServiceControllerView view, IServiceControllerModel model, CancellationToken cancellationToken )
			: this( view, model, new ResetActivationCodeViewFactory(), TimeSpan.FromSeconds( 10 ), cancellationToken )
		{
		}

		/// <summary>
		/// Validates every argument, wires the view to this presenter and then starts polling at
		/// once. The view must therefore be ready to receive updates before construction returns.
		/// </summary>
		internal ServiceControllerPresenter( IServiceControllerView view, IServiceControllerModel model, IResetActivationCodeViewFactory resetActivationCodeViewFactory, TimeSpan servicePollInterval, CancellationToken cancellationToken )
		{
			if ( view == null )
			{
				throw new ArgumentNullException( "view" );
			}

			if ( model == null )
			{
				throw new ArgumentNullException( "model" );
			}

			if ( resetActivationCodeViewFactory == null )
			{
				throw new ArgumentNullException( "resetActivationCodeViewFactory" );
			}

			// The token is the only thing that ends PollStatus, so a token that cannot be
			// cancelled would keep polling forever and Wait would never return.
			if ( cancellationToken.CanBeCanceled == false )
			{
				throw new ArgumentException( "The cancellationToken cannot be cancelled.", "cancellationToken" );
			}

			this.servicePollInterval = servicePollInterval;
			this.cancellationToken = cancellationToken;

			View = view;
			View.Presenter = this;
			Model = model;
			this.resetActivationCodeViewFactory = resetActivationCodeViewFactory;
			// The seeded Running value does not suppress the first update, because initialized is
			// still false.
			this.lastStatus = ServiceControllerStatus.Running;

			// LongRunning suits this loop, which blocks its thread on each delay rather than
			// yielding.
			this.statusTask = new Task( () => this.PollStatus( this.cancellationToken, this.servicePollInterval ), this.cancellationToken, TaskCreationOptions.LongRunning );
			this.statusTask.Start();
		}

		public IServiceControllerModel Model
		{
			get
			{
				this.CheckDisposed();
				return this.model;
			}

			private set
			{
				this.model = value;
			}
		}

		public IServiceControllerView View
		{
			get
			{
				this.CheckDisposed();
				return this.serviceControllerView;
			}

			private set
			{
				this.serviceControllerView = value;
			}
		}

		public void ActivateView()
		{
		}

		public void Dispose()
		{
			this.Dispose( true );
		}

		public void RefreshStatus()
		{
			this.CheckDisposed();

			this.ReadStatus();
		}

		/// <summary>
		/// Proceeds only when the dialog returns OK. It then stops the service and hands the parsed
		/// code to the model, showing start-pending while the reset runs. Only TimeoutException is
		/// caught; any other exception propagates, but the finally block still re-reads status.
		/// </summary>
		public async Task ResetActivationCodeAsync()
		{
			this.CheckDisposed();

			using ( IResetActivationCodeView activationCodeView = this.resetActivationCodeViewFactory.Create() )
			{
				// Passing this lets the dialog call ValidateActivationCode as the user types.
				DialogResult result = activationCodeView.ShowDialog( this );
				if ( result != DialogResult.OK )
				{
					return;
				}

				try
				{
					this.UpdateAgentStatusUi( agentStatus: null );
					this.UpdateServiceUi( ServiceControllerStatus.StopPending );
					await this.model.StopServiceAsync( this.cancellationToken );

					this.UpdateAgentStatusUi( agentStatus: null );
					this.UpdateServiceUi( ServiceControllerStatus.StartPending );
					await Model.ResetActivationCodeAsync( ActivationCode.Parse( activationCodeView.ActivationCode ), this.cancellationToken );

					this.View.ShowNotification( caption: "Activation Code Reset", text: "The activation code has been reset.", icon: NotificationIcon.Info );
				}
				catch ( System.TimeoutException )
				{
					this.View.ShowNotification( Strings.TitleActivationCodeResetFailed, Strings.MessageActivationCodeResetFailed, NotificationIcon.Error );
				}
				finally
				{
					this.ReadStatus();
				}
			}
		}

		/// <summary>
		/// Skips the start whenever the stop times out, so one restart shows at most one timeout
		/// message. That message is for the stop when the stop times out, and for the start only
		/// when the stop succeeded. Status is re-read in every case.
		/// </summary>
		public async Task RestartServiceAsync()
		{
			this.CheckDisposed();

			try
			{
				bool stopped = false;
				this.UpdateAgentStatusUi( agentStatus: null );
				this.UpdateServiceUi( ServiceControllerStatus.StopPending );

				try
				{
					await this.model.StopServiceAsync( this.cancellationToken );
					stopped = true;
				}
				catch ( System.TimeoutException )
				{
					this.View.ShowNotification( Strings.TitleServiceTimeout, Strings.MessageServiceStopTimeout, NotificationIcon.Error );
				}

				if ( stopped )
				{ //only restart the service if stop succeeded
					await this.model.StartServiceAsync( this.cancellationToken );
				}
			}
			catch ( System.TimeoutException )
			{
				this.View.ShowNotification( Strings.TitleServiceTimeout, Strings.MessageServiceStartTimeout, NotificationIcon.Error );
			}
			finally
			{
				this.ReadStatus();
			}
		}

		private void CheckDisposed()
		{
			if ( this.disposed )
			{
				throw new ObjectDisposedException( this.GetType().Name );
			}
		}

		/// <summary>
		/// Whitespace or empty text disables OK and clears the error without calling Validate. Text
		/// that Validate rejects maps FormatException and CryptographicException to separate
		/// messages. Valid text enables OK and clears the error.
		/// </summary>
		public void ValidateActivationCode( IResetActivationCodeView view )
		{
			this.CheckDisposed();

			string activationCodeText = view.ActivationCode;

			try
			{
				if ( string.IsNullOrWhiteSpace( activationCodeText ) )
				{
					view.OkButtonEnabled = false;
				}
				else
				{
					ActivationCode.Validate( activationCodeText );
					view.OkButtonEnabled = true;
				}

				view.ShowValidationError( string.Empty );
			}
			catch ( FormatException )
			{
				view.OkButtonEnabled = false;
				view.ShowValidationError( Strings.InvalidActivationCodeFormatError );
			}
			catch ( System.Security.Cryptography.CryptographicException )
			{
				view.OkButtonEnabled = false;
				view.ShowValidationError( Strings.InvalidActivationCodeCrcError );
			}
		}

		/// <summary>
		/// ObjectDisposedException is not caught here. On a timeout ReadStatus is skipped, so the
		/// view stays in start-pending until the next poll refreshes it.
		/// </summary>
		public async Task StartServiceAsync()
		{
			try
			{
				this.CheckDisposed();
				this.UpdateAgentStatusUi( agentStatus: null );
				this.UpdateServiceUi( ServiceControllerStatus.StartPending );
				await this.model.StartServiceAsync( this.cancellationToken );
				this.ReadStatus();
			}
			catch ( System.TimeoutException )
			{
				this.View.ShowNotification( Strings.TitleServiceTimeout, Strings.MessageServiceStartTimeout, NotificationIcon.Error );
			}
		}

		/// <summary>
		/// Mirrors StartServiceAsync. After a stop timeout the stop-pending state stays until the
		/// next poll.
		/// </summary>
		public async Task StopServiceAsync()
		{
			try
			{
				this.CheckDisposed();
				this.UpdateAgentStatusUi( agentStatus: null );
				this.UpdateServiceUi( ServiceControllerStatus.StopPending );
				await this.model.StopServiceAsync( this.cancellationToken );
				this.ReadStatus();
			}
			catch ( System.TimeoutException )
			{
				this.View.ShowNotification( Strings.TitleServiceTimeout, Strings.MessageServiceStopTimeout, NotificationIcon.Error );
			}
		}

		/// <summary>
		/// Returns only after the token is cancelled. The polling task always ends with an
		/// exception, so this call throws AggregateException.
		/// </summary>
		public void Wait()
		{
			this.statusTask.Wait();
		}

		/// <summary>
		/// Repeat calls do nothing. The polling task must be finished first, because Task.Dispose
		/// throws on a task that has not completed. If either disposal throws, disposed stays
		/// false.
		/// </summary>
		private void Dispose( bool disposing )
		{
			if ( this.disposed == false )
			{
				if ( disposing )
				{
					this.View.Dispose();
					this.statusTask.Dispose();
				}

				this.disposed = true;
			}
		}

		/// <summary>
		/// Disconnected and ServerError both show as not connected, with no tooltip.
		/// </summary>
		private string GetGatewayConnectionStateText( GatewayConnectionState connectionState, out string connectionToolTip )
		{
			// An unlisted state throws InvalidEnumArgumentException, which escapes ReadStatus and
			// ends polling.
			string stateText;

			switch ( connectionState )
			{
				case GatewayConnectionState.AuthorizationRequired:
					stateText = Strings.ConnectionStatusForbidden;
					connectionToolTip = Strings.ConnectionStatusToolTipForbidden;
					break;

				case GatewayConnectionState.Disconnected:
					stateText = Strings.ConnectionStatusNotConnected;
					connectionToolTip = string.Empty;
					break;

				case GatewayConnectionState.Connected:
					stateText = Strings.ConnectionStatusConnected;
					connectionToolTip = string.Empty;
					break;

				case GatewayConnectionState.ServerError:
					stateText = Strings.ConnectionStatusNotConnected;
					connectionToolTip = string.Empty;
					break;

				case GatewayConnectionState.ServerMaintenance:
					stateText = Strings.ConnectionStatusServerMaintenance;
					connectionToolTip = Strings.ConnectionStatusToolTipServerMaintenance;
					break;

				case GatewayConnectionState.InvalidCredentials:
					stateText = Strings.ConnectionStatusUnauthorized;
					connectionToolTip = Strings.ConnectionStatusToolTipUnauthorized;
					break;

				default:
					throw new InvalidEnumArgumentException( "connectionState", (int)connectionState, typeof( GatewayConnectionState ) );
			}

			return stateText;
		}

		/// <summary>
		/// A status outside these seven cases throws, which likewise escapes through
		/// UpdateServiceUi.
		/// </summary>
		private static string GetStatusText( ServiceControllerStatus status )
		{
			switch ( status )
			{
				case ServiceControllerStatus.ContinuePending:
					return Strings.ServiceControllerStatusContinuePending;

				case ServiceControllerStatus.Paused:
					return Strings.ServiceControllerStatusPaused;

				case ServiceControllerStatus.PausePending:
					return Strings.ServiceControllerStatusPausePending;

				case ServiceControllerStatus.Running:
					return Strings.ServiceControllerStatusRunning;
				case ServiceControllerStatus.StartPending:
					return Strings.ServiceControllerStatusStartPending;

				case ServiceControllerStatus.Stopped:
					return Strings.ServiceControllerStatusStopped;

				case ServiceControllerStatus.StopPending:
					return Strings.ServiceControllerStatusStopPending;

				default:
					throw new InvalidEnumArgumentException( "status", (int)status, typeof( ServiceControllerStatus ) );
			}
		}

		/// <summary>
		/// Reads before the first delay, so the view is filled right after construction.
		/// Cancellation during the delay throws out of the Wait call, and cancellation after it
		/// throws at the end.
		/// </summary>
		private void PollStatus( CancellationToken token, TimeSpan pollInterval )
		{
			do
			{
				this.ReadStatus();
				Task.Delay( pollInterval, token ).Wait();
			} while ( token.IsCancellationRequested == false );

			token.ThrowIfCancellationRequested();
		}

		/// <summary>
		/// A timeout or communication failure from the agent shows as disconnected with no server
		/// address, and polling continues. Any other exception ends the polling task.
		/// </summary>
		private void ReadStatus()
		{
			AgentStatus agentStatus;
			try
			{
				agentStatus = this.model.GetAgentStatus();
			}
			catch ( System.TimeoutException exception )
			{
				System.Diagnostics.Trace.WriteLine( exception.ToString() );
				agentStatus = null;
			}
			catch ( CommunicationException exception )
			{
				System.Diagnostics.Trace.WriteLine( exception.ToString() );
				agentStatus = null;
			}
			this.UpdateAgentStatusUi( agentStatus );

			try
			{
				ServiceControllerStatus serviceStatus = this.Model.GetServiceStatus();
				this.UpdateServiceUi( serviceStatus );
			}
			catch ( InvalidOperationException )
			{
				this.View.SetStatusText( Strings.ServiceControllerStatusNotInstalled );
				this.View.StartEnabled = false;
				this.View.StopEnabled = false;
				this.View.RestartEnabled = false;
				this.View.ResetActivationCodeEnabled = false;
			}
		}

		/// <summary>
		/// With no status, shows Disconnected and a null address but leaves the agent identifier
		/// and name as they were. A non-empty display name overwrites the name, while an empty one
		/// keeps the previous one.
		/// </summary>
		private void UpdateAgentStatusUi( AgentStatus agentStatus )
		{
			string toolTip;
			string id;
			Uri serverAddress;
			if ( agentStatus != null )
			{
				id = this.GetGatewayConnectionStateText( agentStatus.ConnectionState, out toolTip );
				serverAddress = agentStatus.ServerAddress;
				this.View.SetAgentIdentifierText( agentStatus.AgentName.Name );
				if ( string.IsNullOrEmpty( agentStatus.AgentDisplayName ) == false )
					this.View.SetAgentNameText( agentStatus.AgentDisplayName );
			}
			else
			{
				id = this.GetGatewayConnectionStateText( GatewayConnectionState.Disconnected, out toolTip );
				serverAddress = null;
			}
			this.View.SetConnectionStatusText( serverAddress, id, toolTip );
		}

		/// <summary>
		/// Pending states fall through the switch with every button disabled. For example, Running
		/// enables stop, restart and reset; Stopped enables start and reset; Paused enables all
		/// four.
		/// </summary>
		private void UpdateServiceUi( ServiceControllerStatus status )
		{
			string statusText = null;
			bool startEnabled = false;
			bool stopEnabled = false;
			bool restartEnabled = false;
			bool resetActivationCodeEnabled = false;

			// For example, the first call with Running writes the view; a second Running call
			// writes nothing; then StopPending writes its text and disables all buttons.
			if ( !this.initialized || status != this.lastStatus )
			{
				statusText = GetStatusText( status );

				switch ( status )
				{
					case ServiceControllerStatus.Running:
						stopEnabled = true;
						restartEnabled = true;
						resetActivationCodeEnabled = true;
						break;

					case ServiceControllerStatus.Stopped:
						startEnabled = true;
						resetActivationCodeEnabled = true;
						break;

					case ServiceControllerStatus.Paused:
						startEnabled = true;
						stopEnabled = true;
						restartEnabled = true;
						resetActivationCodeEnabled = true;
						break;
				}

				this.lastStatus = status;
			}

			if ( statusText != null )
			{
				this.View.SetStatusText( statusText );
				this.View.StartEnabled = startEnabled;
				this.View.StopEnabled = stopEnabled;
				this.View.RestartEnabled = restartEnabled;
				this.View.ResetActivationCodeEnabled = resetActivationCodeEnabled;
				this.initialized = true;
			}
		}

		private readonly CancellationToken cancellationToken;
		private readonly Task statusTask;
		private bool disposed;
		/// <summary>
		/// Stays false until the first view write, so that write happens even when the status
		/// equals the seeded lastStatus.
		/// </summary>
		private bool initialized;
		private ServiceControllerStatus lastStatus;
		private IServiceControllerModel model;
		private readonly IResetActivationCodeViewFactory resetActivationCodeViewFactory;
		private IServiceControllerView serviceControllerView;
		private readonly TimeSpan servicePollInterval;
	}
}

using Ralnovex.Common.Utils;
using Ralnovex.Common.Utils.Adapters.Diagnostics;
using Ralnovex.Common.Utils.Adapters.ServiceProcess;
using Ralnovex.Common.Utils.Parser;
using log4net;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

namespace Ralnovex.Agent.Framework.ServiceProcess
{
	/// <summary>
	/// This class contains a wrapper around ServiceController to facilitate unit testing.
	/// </summary>
	internal sealed class ServiceManager : IServiceManager
	{
		/*
		* * Fields
		*/

		private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		/// <summary>
		/// This instance owns the controller and disposes it; the factories are shared and are not
		/// disposed here.
		/// </summary>
		private readonly IServiceController controller;
		private readonly IProcessFactory processFactory;
		private readonly IFactory<IServiceInfo, IServiceController> serviceInfoFactory;
		private Boolean disposed;
		/*
		* * Constructors
		*/

		/// <summary>
		/// Initialises a new instance of the <see cref="ServiceManager" /> class.
		/// </summary>
		/// <param name="serviceController">The Windows service controller.</param>
		/// <param name="serviceInfoFactory">The factory for creating information about Windows services.</param>
		/// <param name="processFactory">The factory for creating instances of a process.</param>
		internal ServiceManager( IServiceController serviceController, IFactory<IServiceInfo, IServiceController> serviceInfoFactory, IProcessFactory processFactory )
		{
			this.controller = serviceController ?? throw new ArgumentNullException( "serviceController" );
			this.serviceInfoFactory = serviceInfoFactory ?? throw new ArgumentNullException( "serviceInfoFactory" );
			this.processFactory = processFactory ?? throw new ArgumentNullException( "processFactory" );
		}
		/*
		* * Properties
		*/

		/// <summary>
		/// Gets the status of the service.
		/// </summary>
		/// <value>The status of the service.</value>
		public ServiceControllerStatus Status
		{
			get
			{
				this.ThrowOnDisposed();
				// Refresh first, because the controller caches the status from its last query.
				this.controller.Refresh();
				return this.controller.Status;
			}
		}
		/*
		* * Methods
		*/

		/// <summary>
		/// Releases resources associated the current instance of the <see cref="ServiceManager" /> class.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
		}

		/// <summary>
		/// Kills the process for the service.
		/// </summary>
		public void Kill()
		{
			ThrowOnDisposed();

			// Bounds only the wait for exit after the kill, not the earlier steps.
			TimeSpan timeout = TimeSpan.FromSeconds( 15 );

			log.DebugFormat( "Killing process for service: '{0}' ({1})", this.controller.DisplayName, this.controller.ServiceName );

			// Killing a shared host process would take down every service running in it.
			if ( this.controller.ServiceType != ServiceType.Win32OwnProcess )
			{
				throw new FrameworkException( "The process for the service cannot be killed because the process may be shared by multiple services." );
			}

			IServiceInfo serviceInfo = this.serviceInfoFactory.Create( this.controller );
			if ( serviceInfo.IsSystemService )
			{
				throw new FrameworkException( "A system service cannot be killed." );
			}

			// A process identifier of zero indicates that the process is not running.
			if ( serviceInfo.ProcessIdentifier == 0 )
			{
				// Nothing to kill, so this succeeds only if the controller already reports
				// Stopped.
				this.VerifyStopped( new FrameworkException( "The process for the service could not be killed because the process for the service could not be found." ) );
				return;
			}

			try
			{
				// Recovery actions are cleared first so the service is not restarted after the
				// kill; null means clearing failed and the kill goes ahead anyway.
				RecoveryConfiguration recoveryConfiguration = this.ClearRecoveryConfiguration( serviceInfo );
				try
				{
					// ProcessIdentifier is queried again here, so it can differ from the value
					// checked against zero.
					using ( IProcess process = this.processFactory.Create( serviceInfo.ProcessIdentifier ) )
					{
						process.Kill();

						if ( !process.WaitForExit( Convert.ToInt32( timeout.TotalMilliseconds ) ) )
						{
							throw new FrameworkException( string.Format( CultureInfo.InvariantCulture, "The service process did not exit within the timeout '{0}'", timeout ) );
						}
					}
				}
				finally
				{
					// Restored whether or not the kill succeeded; failures are logged, not thrown,
					// so they never replace the kill's own outcome.
					RestoreRecoveryConfiguration( recoveryConfiguration, serviceInfo );
				}
			}
			catch ( InvalidOperationException exception )
			{
				// These can mean the process had already exited; the kill counts as done only if
				// the service now reports Stopped.
				this.VerifyStopped( exception );
			}
			catch ( Win32Exception exception )
			{
				this.VerifyStopped( exception );
			}
		}

		private void RestoreRecoveryConfiguration( RecoveryConfiguration recoveryConfiguration, IServiceInfo serviceInfo )
		{
			if ( recoveryConfiguration != null )
			{
				try
				{
					serviceInfo.RecoveryConfiguration = recoveryConfiguration;
				}
				catch ( FrameworkException ex )
				{
					log.Error( "Unable to restore recovery configuration: " + controller.ServiceName, ex );
				}
			}
		}

		private RecoveryConfiguration ClearRecoveryConfiguration( IServiceInfo serviceInfo )
		{
			try
			{
				RecoveryConfiguration recoveryConfiguration = serviceInfo.RecoveryConfiguration;

				// A default configuration replaces the original, and the original is returned so
				// it can be restored.
				RecoveryConfiguration clearedRecoveryConfiguration = new RecoveryConfiguration();
				serviceInfo.RecoveryConfiguration = clearedRecoveryConfiguration;

				return recoveryConfiguration;
			}
			catch ( FrameworkException ex )
			{
				log.Error( "Unable to clear recovery configuration. It might not be possible to kill the process without it restarting: " + controller.ServiceName, ex );
				return null;
			}
		}

		/// <summary>
		/// Starts the service.
		/// </summary>
		/// <param name="commandLine">The command-line arguments.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		public void Start( CommandLine commandLine, CancellationToken cancellationToken )
		{
			this.ThrowOnDisposed();

			if ( commandLine == null )
			{
				throw new ArgumentNullException( "commandLine" );
			}

			try
			{
				String commandLineString = CommandLineParser.ToCommandLineString( commandLine );
				log.InfoFormat( "Starting service {0}: {1}", controller.ServiceName, commandLineString );

				this.controller.Refresh();
				// Returning here also skips the waits, so starting a running service does nothing.
				if ( this.controller.Status == ServiceControllerStatus.Running )
				{
					log.InfoFormat( "Service already started: {0}.", controller.ServiceName );
					return;
				}

				// Any pending transition is waited out first, so the start command is never sent
				// in the middle of one.
				this.WaitForService( cancellationToken );
				this.controller.Start( CommandLineParser.ToCommandLineArgs( commandLine ).ToArray() );
				// Stopped is the abort status: a service that stops while starting raises
				// TimeoutException, reported below as an unexpected stop.
				this.WaitForStatus( ServiceControllerStatus.Running, cancellationToken, ServiceControllerStatus.Stopped );

				log.InfoFormat( "Started service {0}.", controller.ServiceName );
			}
			catch ( System.TimeoutException exception )
			{
				String message = String.Format( CultureInfo.InvariantCulture, "The service '{0}' started and then stopped unexpectedly.", this.controller.ServiceName );
				throw new FrameworkException( message, exception );
			}
			catch ( InvalidOperationException exception )
			{
				throw new FrameworkException( "Could not start service " + this.controller.ServiceName, exception );
			}
			catch ( Win32Exception exception )
			{
				throw new FrameworkException( "Could not start service " + this.controller.ServiceName, exception );
			}
		}

		/// <summary>
		/// Stops the service.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		public void Stop( CancellationToken cancellationToken )
		{
			this.controller.Refresh();

			log.InfoFormat( "Stopping service '{0}' using service controller.", this.controller.ServiceName );

			if ( this.controller.Status == ServiceControllerStatus.Stopped )
			{
				log.InfoFormat( "Service '{0}' already stopped", this.controller.ServiceName );
				return;
			}

			this.WaitForService( cancellationToken );
			// This wait has no abort status, so it ends only on Stopped or cancellation.
			this.controller.Stop();
			this.WaitForStatus( ServiceControllerStatus.Stopped, cancellationToken );

			log.InfoFormat( "Stopped service '{0}' using service controller.", this.controller.ServiceName );
		}

		/// <summary>
		/// Releases resources associated with the current instance of the <see cref="ServiceManager" /> class.
		/// </summary>
		/// <param name="disposing">
		/// <code>true</code> to release both managed and unmanaged resources;
		/// <code>false</code> to release only unmanaged resources.
		/// </param>
		private void Dispose( Boolean disposing )
		{
			// Only the controller needs releasing; later calls do nothing.
			if ( disposing && !this.disposed )
			{
				this.controller.Dispose();
				this.disposed = true;
			}
		}

		/// <summary>
		/// Checks the current instance has not been disposed.
		/// </summary>
		/// <exception cref="ObjectDisposedException">
		/// Thrown if <see cref="disposed" /> is <code>true</code>
		/// </exception>
		private void ThrowOnDisposed()
		{
			if ( this.disposed )
			{
				throw new ObjectDisposedException( GetType().Name );
			}
		}

		/// <summary>
		/// Checks whether the service has stopped by refreshing the controller.
		/// </summary>
		/// <param name="innerException">The inner exception.</param>
		/// <exception cref="FrameworkException">
		/// Thrown if the service is not stopped.
		/// </exception>
		private void VerifyStopped( Exception innerException )
		{
			this.controller.Refresh();
			if ( controller.Status != ServiceControllerStatus.Stopped )
			{
				throw new FrameworkException( "The process for the service could not be killed. See inner exception for further information.", innerException );
			}
		}

		/// <summary>
		/// Waits for the service to reach a usable state.
		/// </summary>
		private void WaitForService( CancellationToken cancellationToken )
		{
			ServiceControllerStatus status;

			// Each state maps to the state it is heading towards, and waiting for that state ends
			// any transition in progress.
			switch ( controller.Status )
			{
				case ServiceControllerStatus.ContinuePending:
					status = ServiceControllerStatus.Running;
					break;
				case ServiceControllerStatus.PausePending:
				case ServiceControllerStatus.Paused:
					status = ServiceControllerStatus.Paused;
					break;
				case ServiceControllerStatus.StartPending:
				case ServiceControllerStatus.Running:
					status = ServiceControllerStatus.Running;
					break;
				case ServiceControllerStatus.Stopped:
				case ServiceControllerStatus.StopPending:
					status = ServiceControllerStatus.Stopped;
					break;
				default:
					throw new InvalidEnumArgumentException( "Unknown service controller status: " + this.controller.Status.ToString() );
			}

			this.WaitForStatus( status, cancellationToken );
		}

		/// <summary>
		/// The default abortStatus is 0, which no real status equals, so such waits end only on
		/// success or cancellation.
		/// </summary>
		private void WaitForStatus( ServiceControllerStatus status, CancellationToken cancellationToken, ServiceControllerStatus abortStatus = default )
		{
			while ( true )
			{
				try
				{
					// Short polls let the abort status and cancellation be checked every half
					// second.
					this.controller.WaitForStatus( status, TimeSpan.FromMilliseconds( 500 ) );
					break;
				}
				catch ( System.ServiceProcess.TimeoutException )
				{
					this.controller.Refresh();
					if ( this.controller.Status == abortStatus )
					{
						throw new System.TimeoutException( "Timed out waiting for status." );
					}
				}

				// Checked after each poll, so cancellation takes effect within about 500 ms.
				cancellationToken.ThrowIfCancellationRequested();
			}
		}
	}
}

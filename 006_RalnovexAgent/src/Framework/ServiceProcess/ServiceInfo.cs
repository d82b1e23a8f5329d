/*
 * Reads and writes a Windows service's process status and failure-recovery settings through
 * Service Control Manager native calls. Each property access opens the control manager, then the
 * service by name with full access, and closes both when done, so every read reflects current
 * state. Recovery reads size an unmanaged buffer with a first query, while writes marshal actions
 * into unmanaged memory that is freed after the change. Native failures surface as
 * FrameworkException wrapping the Win32 error code.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Ralnovex.Agent.Framework.ServiceProcess
{
	/// <summary>
	/// Represents an operating system service.
	/// </summary>
	public sealed class ServiceInfo : IServiceInfo
	{
		private readonly String serviceName;

		/// <summary>
		/// Only the name is kept; no handle is opened until a property is read or set.
		/// </summary>
		internal ServiceInfo( String serviceName )
		{
			if ( serviceName == null )
			{
				throw new ArgumentNullException( "serviceName" );
			}
			if ( serviceName.Length == 0 )
			{
				throw new ArgumentException( "serviceName cannot be an empty string.", serviceName );
			}
			this.serviceName = serviceName;
		}

		/// <summary>
		/// Gets the process identifier for the service.
		/// </summary>
		public Int32 ProcessIdentifier
		{
			get
			{
				// Queried afresh on each read; ServiceManager treats zero as meaning the process
				// is not running.
				return this.QueryServiceStatus().ProcessId;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the service is a system service.
		/// </summary>
		public Boolean IsSystemService
		{
			get
			{
				NativeMethods.ServiceStatusProcess status = this.QueryServiceStatus();

				Boolean isSystemService = status.ProcessType.HasFlag( ProcessType.SystemProcess );
				return isSystemService;
			}
		}

		/// <summary>
		/// Gets or sets the recovery cofniguration for the service.
		/// </summary>
		public RecoveryConfiguration RecoveryConfiguration
		{
			// Both accessors go straight to the service with nothing cached, so a set followed by
			// a get makes two round trips.
			get
			{
				return this.GetConfiguration();
			}
			set
			{
				this.SetConfiguration( value );
			}
		}

		private NativeMethods.ServiceStatusProcess QueryServiceStatus()
		{
			// The manager handle is opened first and disposed last, since the service handle is
			// obtained through it.
			using ( ServiceHandle manager = OpenServiceControlManager() )
			{
				using ( ServiceHandle service = OpenService( this.serviceName, manager ) )
				{
					NativeMethods.ServiceStatusProcess status = new NativeMethods.ServiceStatusProcess();
					if ( !NativeMethods.QueryServiceStatusEx( service,
						NativeMethods.ServiceControllerStatusType.ProcessInfo,
						ref status,
						Marshal.SizeOf( status ),
						out _ ) )
					{
						// The error code is read right after the failed call, before other native
						// work can replace it.
						Int32 errorCode = Marshal.GetLastWin32Error();
						throw new FrameworkException( "The process identifier for the service could not be obtained: " + this.serviceName, new Win32Exception( errorCode ) );
					}

					return status;
				}
			}
		}

		private RecoveryConfiguration GetConfiguration()
		{
			using ( ServiceHandle manager = OpenServiceControlManager() )
			using ( ServiceHandle service = OpenService( this.serviceName, manager ) )
			{
				// This sizing call passes no buffer, so it fails by design; only bytesNeeded is
				// used.
				NativeMethods.QueryServiceConfig2( service, NativeMethods.ServiceInfoLevel.FailureActions, IntPtr.Zero, 0, out Int32 bytesNeeded );

				IntPtr buffer = Marshal.AllocHGlobal( bytesNeeded );
				if ( buffer == IntPtr.Zero )
				{
					throw new FrameworkException( "Unable to allocate a buffer for QueryServiceConfig: " + this.serviceName );
				}

				try
				{
					if ( !NativeMethods.QueryServiceConfig2( service,
						NativeMethods.ServiceInfoLevel.FailureActions,
						buffer,
						bytesNeeded,
						out bytesNeeded ) )
					{
						Int32 errorCode = Marshal.GetLastWin32Error();
						throw new FrameworkException( "Cannot query service configuration: " + this.serviceName, new Win32Exception( errorCode ) );
					}

					// lpsaActions points into this buffer, so Map must read the actions before the
					// finally frees it.
					NativeMethods.ServiceFailureActions info = (NativeMethods.ServiceFailureActions)Marshal.PtrToStructure( buffer, typeof( NativeMethods.ServiceFailureActions ) );
					RecoveryConfiguration configuration = Map( info );

					return configuration;
				}
				finally
				{
					Marshal.FreeHGlobal( buffer );
				}
			}
		}

		/// <summary>
		/// Builds the native form for writing: exactly three actions are copied into one unmanaged
		/// block, and the caller must free lpsaActions afterwards.
		/// </summary>
		private static NativeMethods.ServiceFailureActions Map( RecoveryConfiguration configuration )
		{
			if ( configuration.Actions.Count != 3 )
			{
				throw new ArgumentException( "The recovery configuration must contain 3 actions.", "configuration" );
			}

			Type actionType = typeof( NativeMethods.ServiceAction );
			Int32 size = Marshal.SizeOf( actionType );
			IntPtr actions = Marshal.AllocHGlobal( size * configuration.Actions.Count );

			for ( Int32 i = 0; i < configuration.Actions.Count; i++ )
			{
				// Each action sits at i times the struct size; with an 8-byte struct, the third
				// starts at 16.
				Int32 offset = i * size;
				ServiceAction action = configuration.Actions[ i ];

				// Delays go out in milliseconds through Convert.ToInt32, which rounds; a
				// one-minute delay becomes 60000.
				NativeMethods.ServiceAction actionNative = new NativeMethods.ServiceAction
				{
					Delay = Convert.ToInt32( action.Delay.TotalMilliseconds ),
					Type = (NativeMethods.ActionType)action.Type
				};

				Marshal.StructureToPtr( actionNative, actions + offset, true );
			}

			// The reset period, unlike the delays, is given in seconds: one day becomes 86400.
			NativeMethods.ServiceFailureActions serviceFailureActions = new NativeMethods.ServiceFailureActions
			{
				cActions = configuration.Actions.Count,
				dwResetPeriod = Convert.ToInt32( configuration.ResetPeriod.TotalSeconds ),
				lpCommand = configuration.Command,
				lpRebootMsg = configuration.RebootMessage,
				lpsaActions = actions
			};

			return serviceFailureActions;
		}

		/// <summary>
		/// Rebuilds the managed form from a native read; the count comes from cActions, so zero
		/// gives an empty collection rather than three defaults, and action types are cast by
		/// numeric value.
		/// </summary>
		private static RecoveryConfiguration Map( NativeMethods.ServiceFailureActions configuration )
		{
			Type actionType = typeof( NativeMethods.ServiceAction );
			Int32 size = Marshal.SizeOf( actionType );

			ServiceAction[] actionList = new ServiceAction[ configuration.cActions ];
			for ( Int32 i = 0; i < configuration.cActions; i++ )
			{
				Int32 offset = i * size;
				NativeMethods.ServiceAction actionNative = (NativeMethods.ServiceAction)Marshal.PtrToStructure( configuration.lpsaActions + offset, typeof( NativeMethods.ServiceAction ) );

				ServiceAction action = new ServiceAction
				{
					Type = (RestartAction)actionNative.Type,
					Delay = TimeSpan.FromMilliseconds( actionNative.Delay )
				};

				actionList[ i ] = action;
			}

			ServiceActionCollection serviceActionCollection = new ServiceActionCollection( actionList );

			RecoveryConfiguration recoveryConfiguration = new RecoveryConfiguration( serviceActionCollection )
			{
				ResetPeriod = TimeSpan.FromSeconds( configuration.dwResetPeriod ),
				Command = configuration.lpCommand,
				RebootMessage = configuration.lpRebootMsg
			};

			return recoveryConfiguration;
		}

		/// <summary>
		/// The caller owns the returned handle; an invalid one, zero or minus one, becomes a
		/// FrameworkException.
		/// </summary>
		private ServiceHandle OpenService( String name, ServiceHandle managerHandle )
		{
			ServiceHandle serviceHandle = NativeMethods.OpenService( managerHandle, name, NativeMethods.ServiceAccess.ServiceAllAccess );
			if ( serviceHandle.IsInvalid )
			{
				Int32 errorCode = Marshal.GetLastWin32Error();
				throw new FrameworkException( "Cannot open service: " + this.serviceName, new Win32Exception( errorCode ) );
			}

			return serviceHandle;
		}

		private static ServiceHandle OpenServiceControlManager()
		{
			// Null machine and database names select the local machine's active services database.
			ServiceHandle manager = NativeMethods.OpenSCManager( null, null, NativeMethods.ScmAccess.AllAccess );
			if ( manager.IsInvalid )
			{
				Int32 errorCode = Marshal.GetLastWin32Error();
				throw new FrameworkException( "Cannot open Service Control Manager.", new Win32Exception( errorCode ) );
			}

			return manager;
		}

		private void SetConfiguration( RecoveryConfiguration configuration )
		{
			using ( ServiceHandle manager = OpenServiceControlManager() )
			using ( ServiceHandle service = OpenService( this.serviceName, manager ) )
			{
				// Map runs before the try, so a wrong action count is rejected before any
				// unmanaged block is allocated.
				NativeMethods.ServiceFailureActions actions = Map( configuration );
				try
				{
					if ( !NativeMethods.ChangeServiceConfig2( service, NativeMethods.ServiceInfoLevel.FailureActions, ref actions ) )
					{
						Int32 errorCode = Marshal.GetLastWin32Error();
						throw new FrameworkException( "Cannot change service configuration: " + this.serviceName, new Win32Exception( errorCode ) );
					}
				}
				finally
				{
					// Memory must be freed once it is no longer needed.
					if ( actions.lpsaActions != IntPtr.Zero )
					{
						// Freed whether or not the change succeeded, releasing the block Map
						// allocated.
						Marshal.FreeHGlobal( actions.lpsaActions );
					}
				}
			}
		}
	}
}

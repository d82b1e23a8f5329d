/*
 * Declares the advapi32 functions, structures and values used to open the service control manager
 * and a service, query a service's process status, and read or change its failure actions.
 * OpenSCManager and OpenService return ServiceHandle values, and the other calls take those
 * values.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralnovex.Agent.Framework.ServiceProcess
{
	/// <summary>
	/// The advapi32 service control manager functions that ServiceInfo and ServiceHandle call.
	/// </summary>
	internal static class NativeMethods
	{
		[Flags]
		internal enum ScmAccess : uint
		{
			AllAccess = 0xF003F
		}

		[Flags]
		internal enum ServiceAccess : uint
		{
			ServiceAllAccess = 0xF01FF
		}

		/// <summary>
		/// These enum values are passed unchanged to Win32, so each must keep the number the API
		/// defines for its info level or action.
		/// </summary>
		internal enum ServiceControllerStatusType
		{
			ProcessInfo = 0
		}

		internal enum ServiceInfoLevel
		{
			FailureActions = 2
		}

		internal enum ActionType
		{
			None = 0,
			Restart = 1,
			Reboot = 2,
			RunCommand = 3
		}

		/// <summary>
		/// SERVICE_STATUS_PROCESS; ProcessType holds dwServiceFlags.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		internal struct ServiceStatusProcess
		{
			/// <summary>
			/// Fields are laid out sequentially and must match the native structure's order and
			/// sizes, since the whole struct is passed by reference.
			/// </summary>
			public Int32 ServiceType;
			public Int32 CurrentState;
			public Int32 ControlsAccepted;
			public Int32 Win32ExitCode;
			public Int32 ServiceSpecificExitCode;
			public Int32 CheckPoint;
			public Int32 WaitHint;
			public Int32 ProcessId;
			public ProcessType ProcessType;
		}

		/// <summary>
		/// SC_ACTION.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		internal struct ServiceAction
		{
			public ActionType Type;
			public Int32 Delay;
		}

		/// <summary>
		/// SERVICE_FAILURE_ACTIONS; lpsaActions points at cActions ServiceAction entries.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
		internal struct ServiceFailureActions
		{
			/// <summary>
			/// With CharSet.Unicode the two strings marshal as pointers to UTF-16 text. lpsaActions
			/// must point at unmanaged memory that holds cActions entries and stays valid for the
			/// whole call.
			/// </summary>
			public Int32 dwResetPeriod;
			public String lpRebootMsg;
			public String lpCommand;
			public Int32 cActions;
			public IntPtr lpsaActions;
		}

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		internal static extern ServiceHandle OpenSCManager( String machineName, String databaseName, ScmAccess desiredAccess );

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		internal static extern ServiceHandle OpenService( ServiceHandle manager, String serviceName, ServiceAccess desiredAccess );

		/// <summary>
		/// SetLastError makes Marshal.GetLastWin32Error meaningful after a false return; bufferSize
		/// must be the marshalled size of ServiceStatusProcess.
		/// </summary>
		[DllImport( "advapi32.dll", SetLastError = true )]
		[return: MarshalAs( UnmanagedType.Bool )]
		internal static extern Boolean QueryServiceStatusEx( ServiceHandle service, ServiceControllerStatusType infoLevel, ref ServiceStatusProcess status, Int32 bufferSize, out Int32 bytesNeeded );

		/// <summary>
		/// When the buffer is too small the call fails and reports in bytesNeeded the size to
		/// allocate before calling again.
		/// </summary>
		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		[return: MarshalAs( UnmanagedType.Bool )]
		internal static extern Boolean QueryServiceConfig2( ServiceHandle service, ServiceInfoLevel infoLevel, IntPtr buffer, Int32 bufferSize, out Int32 bytesNeeded );

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		[return: MarshalAs( UnmanagedType.Bool )]
		internal static extern Boolean ChangeServiceConfig2( ServiceHandle service, ServiceInfoLevel infoLevel, ref ServiceFailureActions info );

		[DllImport( "advapi32.dll", SetLastError = true )]
		[return: MarshalAs( UnmanagedType.Bool )]
		internal static extern Boolean CloseServiceHandle( IntPtr handle );
	}
}

/*
 * Serializable snapshot of a Windows service controller state and its last start date; the
 * debugger display shows both values.
 */
using System;
using System.Diagnostics;
using ServiceProcess = System.ServiceProcess;

namespace Ralnovex.Agent.Modules.Update.Messages
{
	[Serializable]
	[DebuggerDisplay("StartDate: {StartDate} Status: {Status}")]
	public sealed class ServiceStatus
	{
		public ServiceStatus(ServiceProcess::ServiceControllerStatus status, DateTime startDate)
		{
			Status = status;
			StartDate = startDate;
		}

		public ServiceProcess::ServiceControllerStatus Status { get; private set; }

		public DateTime StartDate { get; private set; }
	}
}

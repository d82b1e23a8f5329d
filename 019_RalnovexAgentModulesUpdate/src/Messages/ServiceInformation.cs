/*
 * Serializable pairing of a service installation with its runtime status. Only code in this
 * assembly can create one, and both parts must be non-null.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Ralnovex.Agent.Framework.Modules;

namespace Ralnovex.Agent.Modules.Update.Messages
{
	[Serializable]
	public sealed class ServiceInformation
	{
		internal ServiceInformation(ServiceInstallation installation, ServiceStatus status)
		{
			if (installation == null) throw new ArgumentNullException("installation");
			if (status == null) throw new ArgumentNullException("status");

			Installation = installation;
			Status = status;
		}

		public ServiceInstallation Installation { get; private set; }

		public ServiceStatus Status { get; private set; }
	}
}

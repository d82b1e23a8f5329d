/*
 * Serializable reply carrying the framework release number and a read-only view of the service
 * information list; a null list throws.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Agent.Modules.Update.Messages
{
	[Serializable]
	public sealed class AgentInformationResponse
	{
		public AgentInformationResponse(IList<ServiceInformation> serviceInformation, int frameworkRelease)
		{
			if (serviceInformation == null) throw new ArgumentNullException("serviceInformation");

			// ReadOnlyCollection wraps the given list rather than copying it, so later changes to
			// that list show through.
			ServiceInformation = new ServiceInformationCollection(serviceInformation);
			FrameworkRelease = frameworkRelease;
		}

		public int FrameworkRelease { get; private set; }

		public ServiceInformationCollection ServiceInformation { get; private set; }
	}
}

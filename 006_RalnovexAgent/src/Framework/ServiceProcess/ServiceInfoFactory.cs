using Ralnovex.Common.Utils.Adapters.ServiceProcess;
using System;

namespace Ralnovex.Agent.Framework.ServiceProcess
{
	/// <summary>
	/// Factory class for creating instances of <see cref="ServiceInfo" />.
	/// </summary>
	public sealed class ServiceInfoFactory : IFactory<IServiceInfo, IServiceController>
	{
		/*
		* * Methods
		*/

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="context">The optional context.</param>
		/// <returns>The new instance.</returns>
		public IServiceInfo Create( IServiceController context )
		{
			if ( context == null )
			{
				throw new ArgumentNullException( "context" );
			}

			// Only the name is kept; the ServiceInfo queries the operating system again on every
			// property read.
			ServiceInfo serviceInfo = new ServiceInfo( context.ServiceName );
			return serviceInfo;
		}
	}
}

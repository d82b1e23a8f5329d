using Ralnovex.Common.Utils.Adapters.Diagnostics;
using Ralnovex.Common.Utils.Adapters.ServiceProcess;
using System;

namespace Ralnovex.Agent.Framework.ServiceProcess
{
	/// <summary>
	/// A factory for constructing <see cref="ServiceManager" /> instances.
	/// </summary>
	public sealed class ServiceManagerFactory : IServiceManagerFactory
	{
		/*
		* * Fields
		*/

		private readonly IProcessFactory processFactory;
		/// <summary>
		/// Shared by every manager this factory creates; each manager disposes only its own
		/// controller.
		/// </summary>
		private readonly IServiceControllerFactory serviceControllerFactory;
		private readonly IFactory<IServiceInfo, IServiceController> serviceInfoFactory;
		/*
		* * Constructors
		*/

		/// <summary>
		/// Initialises a new instance of the <see cref="ServiceManagerFactory" /> class.
		/// </summary>
		public ServiceManagerFactory() : this(
			   new ServiceControllerFactory(),
			   new ServiceInfoFactory(),
			   new ProcessFactory() )
		{
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="ServiceManagerFactory" /> class.
		/// </summary>
		/// <param name="serviceControllerFactory">The factory for constructing <see cref="ServiceController" /> instances.</param>
		/// <param name="serviceInfoFactory">The factory for creating information about the service.</param>
		/// <param name="processFactory">The factory for creating processes.</param>
		public ServiceManagerFactory( IServiceControllerFactory serviceControllerFactory, IFactory<IServiceInfo, IServiceController> serviceInfoFactory, IProcessFactory processFactory )
		{
			this.serviceControllerFactory = serviceControllerFactory ?? throw new ArgumentNullException( "serviceControllerFactory" );
			this.serviceInfoFactory = serviceInfoFactory ?? throw new ArgumentNullException( "serviceInfoFactory" );
			this.processFactory = processFactory ?? throw new ArgumentNullException( "processFactory" );
		}
		/*
		* * Methods
		*/

		/// <summary>
		/// Constructs a <see cref="ServiceManager" />.
		/// </summary>
		/// <param name="version">The Agent version number.</param>
		/// <returns>The IServiceManager to use for the Agent service of the specified version.</returns>
		public IServiceManager CreateAgentServiceManager( Version version )
		{
			if ( version == null )
			{
				throw new ArgumentNullException( "version" );
			}

			// Each call creates a new controller, and the returned manager owns and disposes it.
			String serviceName = Modules.ServiceInstallation.GetServiceName( version );
			IServiceController controller = this.serviceControllerFactory.Create( serviceName );

			return new ServiceManager( controller, this.serviceInfoFactory, this.processFactory );
		}

		/// <summary>
		/// Constructs a <see cref="ServiceManager" />.
		/// </summary>
		/// <param name="moduleName">The module name.</param>
		/// <returns>The IServiceManager to use for the specified module.</returns>
		public IServiceManager CreateModuleServiceManager( ModuleName moduleName )
		{
			if ( moduleName == null )
			{
				throw new ArgumentNullException( "moduleName" );
			}

			// Agent and module managers differ only in the service name taken from
			// ServiceInstallation.
			String serviceName = Modules.ServiceInstallation.GetServiceName( moduleName );
			IServiceController controller = this.serviceControllerFactory.Create( serviceName );

			return new ServiceManager( controller, this.serviceInfoFactory, this.processFactory );
		}
	}
}

/*
 * Hosts a class-typed module as a service: the simplex configuration builds a host manager around
 * the module, which is opened and then returned as an ICommunicationObject.
 */
namespace Ralnovex.Agent.Framework.Modules
{
    using System.ServiceModel;

    using Ralnovex.Agent.Framework.Modules.Messages;
    using Ralnovex.Common.ServiceModel.Simplex;

    public static class AgentModuleExtensions
    {
        public static ICommunicationObject HostAsService<TContract>(
        this TContract module,
        SimplexServiceConfiguration<TContract> config)
        where TContract : class
        {
            var serviceHost = config.CreateServiceHostManager(module);

            serviceHost.Open();

            return serviceHost;
        }
    }
}

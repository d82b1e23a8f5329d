/*
 * Creates ServiceControllerAdapter instances, either for one service by name or for every service
 * on a machine. Each framework controller gets its own adapter, and the caller becomes its owner.
 */
using System.Diagnostics.CodeAnalysis;
using System.ServiceProcess;
// ReSharper disable once CheckNamespace

namespace Ralnovex.Common.Utils.Adapters.ServiceProcess
{
    [ExcludeFromCodeCoverage]
    public sealed class ServiceControllerFactory : IServiceControllerFactory
    {
        /// <summary>
        /// The controller has no service name yet, so ServiceName must be set before it is used.
        /// </summary>
        public IServiceController Create() => new ServiceControllerAdapter(new ServiceController());

        public IServiceController Create(string name) => new ServiceControllerAdapter(new ServiceController(name));

        /// <summary>
        /// "." is the machine name for the local computer.
        /// </summary>
        public IServiceController[] GetServices() => GetServices(".");

        /// <summary>
        /// Each adapter owns its controller, so the caller should dispose every element of the
        /// returned array.
        /// </summary>
        public IServiceController[] GetServices(string machineName)
        {
            var systemControllers = ServiceController.GetServices(machineName);
            var controllers = new IServiceController[systemControllers.Length];
            for (var index = 0; index < systemControllers.Length; index++)
            {
                controllers[index] = new ServiceControllerAdapter(systemControllers[index]);
            }

            return controllers;
        }
    }
}

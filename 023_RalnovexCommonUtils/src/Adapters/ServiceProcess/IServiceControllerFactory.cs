/*
 * Creates a service controller, with or without a service name, or lists services as controllers,
 * optionally for a given machine name.
 */
namespace Ralnovex.Common.Utils.Adapters.ServiceProcess
{
    public interface IServiceControllerFactory
    {
        IServiceController Create();

        IServiceController Create(string name);

        IServiceController[] GetServices();

        IServiceController[] GetServices(string machineName);
    }
}

using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Modules.TechTest
{
    class Program
    {
        static void Main()
        {
            // The service is disposed only after WindowsService.Run returns, when the service
            // stops.
            // The framework logs before this assembly does, so the configuration is read here.
            log4net.Config.XmlConfigurator.Configure();
            using (var service = new TechTestModuleService())
            {
                WindowsService.Run(service);
            }
        }
    }
}

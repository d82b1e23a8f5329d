using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Modules.TechTest
{
    class Program
    {
        static void Main()
        {
            // The service is disposed only after WindowsService.Run returns, when the service
            // stops.
            using (var service = new TechTestModuleService())
            {
                WindowsService.Run(service);
            }
        }
    }
}

using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Common.Utils;
using Ralnovex.Driver;

namespace Ralnovex.Agent.Modules.Device
{
    [ExcludeFromCodeCoverage]
    internal static class Program
    {
        private static void Main()
        {
            // The framework logs before this assembly does, so the configuration is read here.
            log4net.Config.XmlConfigurator.Configure();
            WindowsService.Run<DeviceAgentService>();
        }
    }

    /// <summary>
    /// The Device module: the drivers beside it, run by a device host.
    /// </summary>
    public sealed class DeviceAgentService : AgentModuleService
    {
        protected override ModuleName ModuleName => new ModuleName("Device", Version);

        protected override IAgentModule CreateModule(CancellationToken cancellationToken)
        {
            var loader = new DriverLoader();
            loader.Initialize();
            loader.Load(false);
            return new DeviceModule(new IAgentModule[] { new DeviceHandler(new DeviceHost()) });
        }
    }

    internal sealed class DeviceModule : DelegatingAgentMessageHandler
    {
        public DeviceModule(System.Collections.Generic.IList<IAgentModule> handlers) : base(handlers)
        {
        }
    }
}

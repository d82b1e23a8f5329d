/*
 * Service configuration for the IDeviceModule contract that sets UseMaxMessageSizes to true on
 * every construction.
 */
using Ralnovex.Common.ServiceModel.Simplex;

namespace Ralnovex.Agent.Modules.Device.Contracts
{
    public sealed class DeviceModuleConfiguration : SimplexServiceConfiguration<IDeviceModule>
    {
        public DeviceModuleConfiguration( ) => UseMaxMessageSizes = true;
    }
}

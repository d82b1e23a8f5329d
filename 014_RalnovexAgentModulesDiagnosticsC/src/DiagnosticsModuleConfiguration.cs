/*
 * Configures the simplex service for IDiagnosticsModule, turning on maximum message sizes at
 * construction.
 */
using Ralnovex.Common.ServiceModel.Simplex;


namespace Ralnovex.Agent.Modules.Diagnostics.Contracts
{
    public class DiagnosticsModuleConfiguration : SimplexServiceConfiguration<IDiagnosticsModule>
    {
        public DiagnosticsModuleConfiguration()
        {
            UseMaxMessageSizes = true;
        }
    }
}

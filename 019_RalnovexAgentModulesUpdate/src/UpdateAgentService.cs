using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Common.Utils;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// The implementation of the Agent module service.
    /// </summary>
    public sealed class UpdateAgentService : AgentModuleService
    {
        /// <summary>
        /// Creates the module.
        /// </summary>
        /// <param name="cancellationToken">The token that can be used to signal cancellation.</param>
        /// <returns>The created module.</returns>
        protected override IAgentModule CreateModule(System.Threading.CancellationToken cancellationToken)
        {
            // The command line must be an AgentModuleServiceCommandLine. Any other type throws
            // InvalidCastException here.
            var result = new UpdateModule(((Framework.Configuration.AgentModuleServiceCommandLine)this.CommandLine).AgentName);

            return result;
        }

        /// <summary>
        /// "Update" is the name ModulePackageUpdater treats specially, so this module never stops
        /// or removes its own old version.
        /// </summary>
        protected override ModuleName ModuleName => new ModuleName("Update", Version);
    }
}

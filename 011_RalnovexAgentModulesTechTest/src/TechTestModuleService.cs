/*
 * Registers the tech test module with the agent service host under the name TechTest and Version,
 * creating a new TechTestModule whenever CreateModule is called.
 */
using Ralnovex.Agent.Framework.Modules;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Ralnovex.Agent.Modules.TechTest
{
    [ExcludeFromCodeCoverage]
    public sealed class TechTestModuleService : AgentModuleService
    {
        protected override ModuleName ModuleName => new ModuleName("TechTest", Version);

        protected override IAgentModule CreateModule(CancellationToken cancellationToken) => new TechTestModule();
    }
}

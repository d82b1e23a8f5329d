/*
 * Creates a ModuleHost for a module name, given a module factory delegate, the version being
 * upgraded from, and a cancellation token.
 */
using System;
using System.Threading;

namespace Ralnovex.Agent.Framework.Modules {
    public interface IModuleHostFactory {
        ModuleHost Create(ModuleName moduleName, Func<ModuleContext, CancellationToken, IAgentModule> moduleFactory, Version upgradeFrom, CancellationToken cancellationToken);
    }
}

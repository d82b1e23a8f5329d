/*
 * Creates service managers, either for the agent at a given version or for a named module.
 */
using System;

namespace Ralnovex.Agent.Framework.ServiceProcess {
    public interface IServiceManagerFactory {
        IServiceManager CreateAgentServiceManager(Version version);
        IServiceManager CreateModuleServiceManager(ModuleName moduleName);
    }
}

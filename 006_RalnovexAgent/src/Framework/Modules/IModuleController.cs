/*
 * Component task that can stop the modules it controls when asked.
 */
namespace Ralnovex.Agent.Framework.Modules {
    public interface IModuleController : IComponentTask {
        void StopModules();
    }
}

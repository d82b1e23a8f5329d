/*
 * Registers and unregisters IRegisteredObject instances with the web hosting environment.
 * Unregistering declares an unrestricted security permission demand.
 */
using System.Security.Permissions;
using System.Web.Hosting;

namespace Ralnovex.Agent.Adapters.Web {
    public interface IHostingEnvironment {
        void RegisterObject(IRegisteredObject obj);

        [SecurityPermission(SecurityAction.Demand, Unrestricted = true)]
        void UnregisterObject(IRegisteredObject obj);
    }
}

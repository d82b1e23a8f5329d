/*
 * Process kind: UserProcess is zero and the default, and SystemProcess is one.
 */
namespace Ralnovex.Agent.Framework.ServiceProcess {
    enum ProcessType {
        UserProcess = 0,
        SystemProcess = 1,
    }
}

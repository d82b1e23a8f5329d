/*
 * Explicit action codes run from 0 for None through 3 for RunCommand, including Restart and
 * Reboot.
 */
namespace Ralnovex.Agent.Framework.ServiceProcess {
    public enum RestartAction {
        None = 0,
        Restart = 1,
        Reboot = 2,
        RunCommand = 3
    }
}

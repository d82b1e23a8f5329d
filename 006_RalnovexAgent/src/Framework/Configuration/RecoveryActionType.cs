/*
 * Recovery action choices: None is zero and therefore the default, and Restart follows as one.
 */
namespace Ralnovex.Agent.Framework.Configuration {
    public enum RecoveryActionType {
        None = 0,
        Restart,
    }
}

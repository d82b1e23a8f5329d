/*
 * Agent queue identifiers with explicit values, from None at zero through DeadLetter at five.
 */
namespace Ralnovex.Agent.Messaging {
    public enum AgentQueue {
        None = 0,
        Gateway = 1,
        Broker = 2,
        ModuleController = 3,
        Poison = 4,
        DeadLetter = 5,
    }
}

/*
 * API states in a different order from the Agent enum; the default (0) is Pending.
 */
namespace Ralnovex.Agent.Modules.Shell.Contracts.Api
{
    public enum CommandState
    {
        Pending,
        Busy,
        Done,
        Error,
        NotFound
    }
}

/*
 * Agent-side command states; NotFound comes first, so it is the default value (0).
 */
namespace Ralnovex.Agent.Modules.Shell.Contracts.Agent
{
    public enum CommandState
    {
        NotFound,
        Pending,
        Busy,
        Done,
        Error
    }
}

/*
 * A module's log settings: a settable level and a path, with Load and Save methods.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Logging
{
    using Ralnovex.Agent.Modules.Diagnostics.Contracts;

    public interface ILogConfiguration
    {
        LogLevel Level { get; set; }

        string Path { get; }

        void Load();

        void Save();
    }
}

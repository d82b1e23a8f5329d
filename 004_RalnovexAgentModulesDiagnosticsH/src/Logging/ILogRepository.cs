/*
 * Looks up the log configurations that belong to a given module name.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Logging
{
    using System.Collections.Generic;

    public interface ILogRepository
    {
        IEnumerable<ILogConfiguration> Find(string module);
    }
}

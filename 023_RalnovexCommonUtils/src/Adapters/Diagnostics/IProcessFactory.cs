/*
 * Produces IProcess instances either from start settings, choosing whether exit events are raised,
 * or for an existing process identifier.
 */
using System.Diagnostics;

namespace Ralnovex.Common.Utils.Adapters.Diagnostics
{
    public interface IProcessFactory
    {
        IProcess Create(ProcessStartInfo startInfo, bool enableRaisingEvents);

        IProcess Create(int processIdentifier);
    }
}

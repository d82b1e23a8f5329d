/*
 * File operations across a list of log directories: files matching a pattern, one file by name,
 * and deletion governed by a maximum interval.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Logging
{
    using System;
    using System.Collections.Generic;

    public interface ILogDirectoryInfo
    {
        IEnumerable<string> GetFiles(List<string> directoriesToCheck, string searchPattern);
        string GetFile(List<string> directoriesToCheck, string filename);
        void DeleteFiles(List<string> directoryPaths, TimeSpan maxFileInterval);
    }
}

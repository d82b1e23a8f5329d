/*
 * Exposes a few System.Environment-style members: operating-system bitness, process exit, variable
 * expansion, and special and temporary folder paths.
 */
using System;

namespace Ralnovex.Common.Utils.Adapters
{
    public interface IEnvironment
    {
        bool Is64BitOperatingSystem { get; }

        void Exit(int exitCode);

        string ExpandEnvironmentVariables(string name);

        string GetFolderPath(Environment.SpecialFolder folder);

        string GetTempPath();
    }
}

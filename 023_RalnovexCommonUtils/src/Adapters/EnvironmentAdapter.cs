/*
 * Routes IEnvironment calls straight to System.Environment and System.IO.Path, so code that
 * depends on the interface can swap in a fake process environment.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Ralnovex.Common.Utils.Adapters
{
    [ExcludeFromCodeCoverage]
    public class EnvironmentAdapter : IEnvironment
    {
        public bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;

        /// <summary>
        /// Ends the whole process with the given code, so no code after this call runs.
        /// </summary>
        public void Exit(int exitCode)
        {
            Environment.Exit(exitCode);
        }

        public string ExpandEnvironmentVariables(string name)
        {
            return Environment.ExpandEnvironmentVariables(name);
        }

        public string GetFolderPath(Environment.SpecialFolder folder)
        {
            return Environment.GetFolderPath(folder);
        }

        /// <summary>
        /// Comes from Path rather than Environment, but sits here with the other machine settings.
        /// </summary>
        public string GetTempPath()
        {
            return Path.GetTempPath();
        }
    }
}

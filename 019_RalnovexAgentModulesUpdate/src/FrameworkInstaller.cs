using System;
using Ralnovex.Agent.Adapters.Microsoft.Win32;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// The .NET Framework 4 on this machine, read from its setup key.
    /// </summary>
    internal sealed class FrameworkInstaller : IFrameworkInstaller
    {
        private const string SetupKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        private readonly IComputer computer;
        private readonly IRegistry registry;

        public FrameworkInstaller(IComputer computer, IRegistry registry)
        {
            this.computer = computer;
            this.registry = registry;
        }

        /// <summary>
        /// The installed release of the .NET Framework 4 (528040 and up is 4.8), or 0 when none is
        /// recorded.
        /// </summary>
        public int CurrentRelease
        {
            get
            {
                using (var key = registry.LocalMachine.OpenSubKey(SetupKey))
                {
                    return key?.GetValue("Release") is int release ? release : 0;
                }
            }
        }

        public InstallResult Install()
        {
            throw new NotSupportedException("This agent has no framework package to install.");
        }

        public void Reboot()
        {
            computer.Reboot();
        }
    }
}

using System;
using Ralnovex.Agent.Adapters.Microsoft.Win32;
using Ralnovex.Common.Utils.Adapters;
using Ralnovex.Common.Utils.Adapters.Diagnostics;

namespace Ralnovex.Agent.Modules.Update
{
    public sealed class FrameworkInstallerFactory : IFrameworkInstallerFactory
    {
        private readonly IComputer computer;
        private readonly IRegistry registry;

        /// <summary>
        /// The environment and the process factory are what an installer of the framework would run
        /// with; no caller installs the framework, so only the computer and the registry are kept.
        /// </summary>
        public FrameworkInstallerFactory(IEnvironment environment, IProcessFactory processFactory, IComputer computer, IRegistry registry)
        {
            if (environment == null) throw new ArgumentNullException("environment");
            if (processFactory == null) throw new ArgumentNullException("processFactory");
            if (computer == null) throw new ArgumentNullException("computer");
            if (registry == null) throw new ArgumentNullException("registry");

            this.computer = computer;
            this.registry = registry;
        }

        public IFrameworkInstaller Create()
        {
            return new FrameworkInstaller(computer, registry);
        }
    }
}

using System;
using System.Threading;
using Ralnovex.Agent.Modules.Update.Messages;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// Replaces the installed version of a product with the version of a package.
    /// </summary>
    public interface IPackageUpdater
    {
        string ProductName { get; }

        Version NewVersion { get; }

        Version OldVersion { get; }

        void Update(UpdateTimeout timeout, CancellationToken cancellationToken);
    }
}

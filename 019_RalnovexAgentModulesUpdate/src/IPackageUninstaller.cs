using System.Threading;

namespace Ralnovex.Agent.Modules.Update
{
    public interface IPackageUninstaller
    {
        void Uninstall(CancellationToken cancellationToken);
    }
}

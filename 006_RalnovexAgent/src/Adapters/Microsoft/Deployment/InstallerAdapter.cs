/*
 * Forwards each IInstaller call to the static Windows Installer API, so settings such as the
 * internal UI level belong to the process, not to one adapter instance. OpenPackage wraps the
 * opened session in a SessionAdapter, which the caller then has to dispose.
 */
using WixToolset.Dtf.WindowsInstaller;

namespace Ralnovex.Agent.Adapters.Microsoft.Deployment {
    public sealed class InstallerAdapter : IInstaller {
        public bool RebootRequired => Installer.RebootRequired;

        public void InstallProduct(string packagePath, string commandLine) {
            Installer.InstallProduct(packagePath, commandLine);
        }

        public ISession OpenPackage(string packagePath, bool ignoreMachineState) {
            return new SessionAdapter(Installer.OpenPackage(packagePath, ignoreMachineState));
        }

        public void SetInternalUI(InstallUIOptions uiOptions) {
            Installer.SetInternalUI(uiOptions);
        }

        public bool VerifyPackage(string packagePath) {
            return Installer.VerifyPackage(packagePath);
        }
    }
}

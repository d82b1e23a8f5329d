using WixToolset.Dtf.WindowsInstaller;

namespace Ralnovex.Agent.Adapters.Microsoft.Deployment {
    /// <summary>
    /// Windows Installer's package operations behind an interface, so installing code can be tested
    /// without installing anything.
    /// </summary>
    public interface IInstaller {
        /// <summary>
        /// True while an installation waits for a reboot.
        /// </summary>
        bool RebootRequired { get; }
        void InstallProduct(string packagePath, string commandLine);
        ISession OpenPackage(string packagePath, bool ignoreMachineState);
        void SetInternalUI(InstallUIOptions uiOptions);
        bool VerifyPackage(string packagePath);
    }
}

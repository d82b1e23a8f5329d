/*
 * Declares what an updater does with a package file at a path: reads its product name and version,
 * checks it, and installs or uninstalls it.
 */
using System;

namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// Reads, installs and uninstalls Windows Installer packages.
    /// </summary>
    public interface IPackageInstaller
    {
        string GetProductName(string path);

        Version GetProductVersion(string path);

        void Install(string path, params InstallerProperty[] properties);

        bool IsInstalled(string path);

        void Uninstall(string path);

        void VerifyPackage(string path);
    }
}

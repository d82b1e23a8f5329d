namespace Ralnovex.Agent.Modules.Update
{
    public interface IPackageUpdaterFactory
    {
        /// <summary>
        /// The updater for the package at the path, chosen by its product name.
        /// </summary>
        IPackageUpdater Create(string path);

        IPackageUninstaller CreateUninstaller(ModuleName moduleName);
    }
}

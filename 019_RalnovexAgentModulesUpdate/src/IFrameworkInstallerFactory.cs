namespace Ralnovex.Agent.Modules.Update
{
    public interface IFrameworkInstallerFactory
    {
        IFrameworkInstaller Create();
    }
}

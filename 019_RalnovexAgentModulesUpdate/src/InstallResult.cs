namespace Ralnovex.Agent.Modules.Update
{
    /// <summary>
    /// How an executable installer ended.
    /// </summary>
    public enum InstallResult
    {
        Installed,
        RebootRequired,
        Failed,
    }
}

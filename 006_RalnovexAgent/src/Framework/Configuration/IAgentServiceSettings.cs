namespace Ralnovex.Agent.Framework.Configuration
{
    /// <summary>
    /// The agent service's settings that an uninstall or update changes.
    /// </summary>
    public interface IAgentServiceSettings
    {
        bool StopModules { get; set; }
    }
}

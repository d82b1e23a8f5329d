using log4net.Config;

namespace Ralnovex.Agent.Modules.Shell.Restart;

/// <summary>
/// Sets up log4net from the log4net section of the tool's configuration file.
/// </summary>
internal static class LoggingConfigurator
{
    public static void ConfigureLogging()
    {
        XmlConfigurator.Configure();
    }
}

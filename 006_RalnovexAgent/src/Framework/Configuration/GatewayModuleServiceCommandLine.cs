namespace Ralnovex.Agent.Framework.Configuration
{
    /// <summary>
    /// Start arguments of a module hosted for the gateway; it takes the upgrade switch only.
    /// </summary>
    public sealed class GatewayModuleServiceCommandLine : UpgradeableServiceCommandLine
    {
    }
}

/*
 * Describes a service: its process id, whether it is a system service, and a settable recovery
 * configuration.
 */
namespace Ralnovex.Agent.Framework.ServiceProcess {
    public interface IServiceInfo {
        int ProcessIdentifier { get; }
        bool IsSystemService { get; }
        RecoveryConfiguration RecoveryConfiguration { get; set; }
    }
}

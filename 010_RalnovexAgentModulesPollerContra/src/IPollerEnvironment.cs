/*
 * Abstraction over poller file locations and GUI-install detection, so callers can swap out the
 * machine-dependent lookups in PollerEnvironment.
 */
namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	public interface IPollerEnvironment
	{
		string GetCliPollerExePath();
		string GetGuiPollerInstallPath();
		string GetCliPollerInstallPath();
		string GetPollerModuleDataPath();
		string GetPerformanceMonitorIniPath();
		string GetPollerDataPath(string name);
		bool IsGuiPollerInstalled();
	}
}

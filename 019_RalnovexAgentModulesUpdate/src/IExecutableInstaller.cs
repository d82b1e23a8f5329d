/*
 * Contract to run an install that returns an InstallResult, plus a separate Reboot call.
 */
namespace Ralnovex.Agent.Modules.Update
{
	public interface IExecutableInstaller
	{
		InstallResult Install();

		void Reboot();
	}
}

/*
 * Executable installer that also reports the current framework release number.
 */
namespace Ralnovex.Agent.Modules.Update
{
	public interface IFrameworkInstaller : IExecutableInstaller
	{
		int CurrentRelease { get; }
	}
}

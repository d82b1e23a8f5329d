/*
 * Declares a single Reboot operation for implementations to carry out.
 */
namespace Ralnovex.Agent.Modules.Update
{
	public interface IComputer
	{
		void Reboot();
	}
}

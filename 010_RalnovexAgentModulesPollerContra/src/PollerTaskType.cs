/*
 * Task kinds with fixed wire values; Unknow (0) is what an unset field holds.
 */
namespace Ralnovex.Agent.Modules.Poller.Contracts
{
	public enum PollerTaskType
	{
		Unknow = 0,
		Device = 1,
		Utility = 2,
		Watch = 3
	}
}

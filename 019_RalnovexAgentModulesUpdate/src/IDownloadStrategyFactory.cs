/*
 * Creates a download strategy for a URI scheme string, such as "https".
 */
namespace Ralnovex.Agent.Modules.Update
{
	public interface IDownloadStrategyFactory
	{
		IDownloadStrategy Create(string scheme);
	}
}

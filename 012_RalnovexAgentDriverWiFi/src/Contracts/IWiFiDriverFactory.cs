/*
 * Builds a driver for a controller kind from untyped connection details.
 */
namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
	public interface IWiFiDriverFactory
	{
		IWiFiDriver Create(ControllerType controllerType, object connectionDetails);
	}
}

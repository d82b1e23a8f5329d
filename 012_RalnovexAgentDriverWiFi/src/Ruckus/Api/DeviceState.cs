/*
 * Ruckus device states; Online is implicitly 0, the default value.
 */
namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Api
{
    public enum DeviceState
    {
        Online,
        
        Offline,
        
        Flagged
    }
}

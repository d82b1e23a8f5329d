/*
 * Radio bands; None is 0, the default, and the two bands are 1 and 2.
 */
namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    public enum RadioBand
    {
        None = 0,
        Band2400MHz,
        Band5000MHz
    }
}

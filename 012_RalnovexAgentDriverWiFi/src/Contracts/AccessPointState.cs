/*
 * Access point states numbered from 1, so the default zero matches none.
 */
namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    public enum AccessPointState
    {
        Up = 1,
        Down,
        OutOfService
    }
}

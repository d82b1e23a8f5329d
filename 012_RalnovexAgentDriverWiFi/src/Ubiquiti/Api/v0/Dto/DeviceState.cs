/*
 * Ubiquiti device state codes with explicit values 0 through 6, mapping each number to a name.
 */
namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto
{
    public enum DeviceState
    {
        Disconnected = 0,

        Connected = 1,

        Unknown_2 = 2,

        Unknown_3 = 3,

        Updating = 4,

        Provisioning = 5,

        HeatbeatMissed = 6
    }
}

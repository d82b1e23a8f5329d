/*
 * Marks a device as real (0, the default) or simulated (1).
 */
namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Devices
{
    public enum SimType
    {
        Real = 0,

        Simulated = 1
    }
}

/*
 * Device alarm severities that rise in value, from Undetermined at 0 to Critical at 5.
 */
namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Devices
{
    public enum AlarmSeverity
    {
        Undetermined = 0,

        Clear = 1,

        Info = 2,

        Minor = 3,

        Major = 4,

        Critical = 5
    }
}

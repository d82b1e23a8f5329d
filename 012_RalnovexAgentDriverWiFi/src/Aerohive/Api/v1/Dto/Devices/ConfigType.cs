/*
 * Device IP addressing modes: static, or DHCP with or without fallback.
 */
namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Devices
{
    public enum ConfigType
    {
        Static_IP = 0,

        DHCP_Client_With_Fallback = 1,

        DHCP_Client_Without_Fallback = 2
    }
}

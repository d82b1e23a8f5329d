/*
 * Client connection states; Connected has the implicit value 0 and Disconnected has 1.
 */
namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Clients
{
    public enum ConnectionStatus
    {
        Connected,

        Disconnected
    }
}

/*
 * Connection state codes; Unknown is zero, so unset values default there.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    public enum ConnectionStatus : int
    {
        Unknown = 0,
        Up = 1,
        Down = 2
    }
}

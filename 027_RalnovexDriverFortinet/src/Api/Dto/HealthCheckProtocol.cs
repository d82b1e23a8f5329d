/*
 * Health check protocol codes; zero (Unknown) is the default when unset.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    public enum HealthCheckProtocol : int
    {
        Unknown = 0,
        Ping = 1
    }
}

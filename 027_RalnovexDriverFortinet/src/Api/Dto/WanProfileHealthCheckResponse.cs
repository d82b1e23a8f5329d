/*
 * Typed response whose data entries are WanProfileHealthCheckData items.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    public sealed class WanProfileHealthCheckResponse : Response<WanProfileHealthCheckData>
    {
        public WanProfileHealthCheckResponse()
        {
        }
    }
}

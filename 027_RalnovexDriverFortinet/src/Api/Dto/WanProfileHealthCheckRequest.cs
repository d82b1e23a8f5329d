/*
 * Builds a GET for one WAN profile's SD-WAN health checks. A missing filter falls back to the root
 * vdom query.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    public sealed class WanProfileHealthCheckRequest : Request
    {
        public WanProfileHealthCheckRequest(string adom, string profileName, IQueryFilter filter, string session)
            : base(ApiMethod.Get,
                $"pm/config/adom/{adom}/wanprof/{profileName}/system/sdwan/health-check{(filter == null ? "?vdom=root" : $"?{filter.ToQueryString()}")}",
                session)
        {
        }
    }
}

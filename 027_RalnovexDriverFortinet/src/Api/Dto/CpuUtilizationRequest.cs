/*
 * Sends a GET of the device's vdom-resource monitor endpoint through the proxy to one device in
 * one administrative domain. The filter supplies the query string, and CpuUtilization is given as
 * the result type.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    /// <summary>
    /// {"id":2,"jsonrpc":"2.0","method":"get","params":[{"data":{},"url":"/api/v2/monitor/system/vdom-resource?vdom=root"}]}
    /// https://fndn.fortinet.net/index.php?/topic/100859-get-all-sd-wan-members/
    /// </summary>
    public sealed class CpuUtilizationRequest : ProxiedRequest {
        public CpuUtilizationRequest(
            string adom,
            string device,
            string session,
            IQueryFilter filter,
            int timeout = 60) :
            base(session, new ProxyParam(ApiMethod.Get, "/api/v2/monitor/system/vdom-resource",
                $"/adom/{adom}/device/{device}", filter, typeof(CpuUtilization), timeout)) {
        }
    }
}

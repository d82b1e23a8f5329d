/*
 * Wraps a GET of the device's available-interfaces monitor endpoint in a proxied request. The
 * request goes to one device of one administrative domain and carries the caller's session and
 * filter.
 */
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    /// <summary>
    /// {"id":150,"jsonrpc":"2.0","method":"get","params":[{"data":{},"url":"/api/v2/monitor/system/available-interfaces?vdom=root&filter=role==wan"}]}
    /// https://fndn.fortinet.net/index.php?/topic/100859-get-all-sd-wan-members/
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public sealed class AvailableInterfacesRequest : ProxiedRequest {
        /// <summary>
        /// The target is built as "/adom/{adom}/device/{device}", so adom "root" and device "fw1"
        /// give "/adom/root/device/fw1"; results are described as AvailableInterface.
        /// </summary>
        public AvailableInterfacesRequest(string adom, string device, string session, IQueryFilter filter,
            int timeout = 60)
            : base(session,
                new ProxyParam(ApiMethod.Get, "/api/v2/monitor/system/available-interfaces", $"/adom/{adom}/device/{device}",
                    filter, typeof(AvailableInterface), timeout)) {
        }
    }
}

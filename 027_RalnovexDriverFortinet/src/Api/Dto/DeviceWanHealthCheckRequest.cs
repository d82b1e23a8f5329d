/*
 * Requests the virtual-WAN health-check monitor data through the proxy for one or several devices
 * of the same administrative domain in a single call. The single-device constructor wraps the name
 * in an array and hands it to the multi-device one. No result type is given.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Fortinet.Api.Dto {
    /// <summary>
    /// {"url": "/api/v2/monitor/virtual-wan/health-check?vdom=root", "data": {}}
    /// https://docs.fortinet.com/document/fortimanager/6.2.0/fortiswan-40-getting-started/264426/monitoring-sd-wan-members-health-checks
    /// </summary>
    public sealed class DeviceWanHealthCheckRequest : ProxiedRequest {
        public DeviceWanHealthCheckRequest(
            string adom, 
            string device, 
            string session, 
            IQueryFilter filter = null, 
            int timeout = 60) : this(adom, new[] {device}, session, filter, timeout) {
        }
        
        public DeviceWanHealthCheckRequest(
            string adom,
            IEnumerable<string> devices,
            string session,
            IQueryFilter filter = null,
            int timeout = 60) : base(session,
            new ProxyParam(ApiMethod.Get, "/api/v2/monitor/virtual-wan/health-check", GetTargets(adom, devices), filter,
                null, timeout)) {
        }

        /// <summary>
        /// Select is deferred, so devices is enumerated only when the targets are iterated; adom
        /// "root" with ["a","b"] gives "/adom/root/device/a" and "/adom/root/device/b".
        /// </summary>
        static IEnumerable<string> GetTargets(string adom, IEnumerable<string> devices) {
            return devices.Select(device => "/adom/" + adom + "/device/" + device);
        }
    }
}

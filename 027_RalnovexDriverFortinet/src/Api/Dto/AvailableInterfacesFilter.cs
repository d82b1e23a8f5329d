/*
 * Builds the query string that narrows the available-interfaces request to one vdom and to
 * WAN-role interfaces, optionally widened to tunnels and SD-WAN zones.
 */
using System.Diagnostics;

namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    [DebuggerDisplay("IncludeTunnels: {" + nameof(IncludeTunnels) + "}")]
    public sealed class AvailableInterfacesFilter : IQueryFilter {
        public AvailableInterfacesFilter(bool includeTunnels, string vdom) {
            IncludeTunnels = includeTunnels;
            Vdom = vdom;
        }

        public bool IncludeTunnels { get; }
        public string Vdom { get; }

        public string ToQueryString() {
            var filter = IncludeTunnels
                ? "filter=type==tunnel,type==sdwan-zone,role==wan"
                : "filter=role==wan";

            // For example, vdom "root" without tunnels gives "vdom=root&filter=role==wan".
            return $"vdom={Vdom}&{filter}";
        }
    }
}

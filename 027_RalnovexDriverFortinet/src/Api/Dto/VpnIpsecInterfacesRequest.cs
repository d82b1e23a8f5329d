/*
 * Asks the proxy to GET IPsec monitor data from one device in an ADOM, requesting only
 * VpnIpsecInterface fields plus the filter's query. Example: adom a and device d target
 * '/adom/a/device/d'.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	public sealed class VpnIpsecInterfacesRequest : ProxiedRequest
	{
		public VpnIpsecInterfacesRequest(
			string adom,
			string device,
			string session,
			IQueryFilter filter,
			int timeout = 60)
			: base(session, new ProxyParam(
					ApiMethod.Get,
					"/api/v2/monitor/vpn/ipsec",
					$"/adom/{adom}/device/{device}",
					filter,
					typeof(VpnIpsecInterface),
					timeout))
		{
		}
	}
}

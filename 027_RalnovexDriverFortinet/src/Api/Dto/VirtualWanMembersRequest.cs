/*
 * Asks the proxy to GET virtual-wan members from one device in an ADOM, requesting only
 * VirtualWanMember fields plus the filter's query. Example: adom a and device d target
 * '/adom/a/device/d'.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	public sealed class VirtualWanMembersRequest : ProxiedRequest
	{
		public VirtualWanMembersRequest(
			string adom,
			string device,
			string session,
			IQueryFilter filter,
			int timeout = 60)
			: base(session, new ProxyParam(
					ApiMethod.Get,
					"/api/v2/monitor/virtual-wan/members",
					$"/adom/{adom}/device/{device}",
					filter,
					typeof(VirtualWanMember),
					timeout))
		{
		}
	}
}

/*
 * Asks the proxy to GET the interface monitor from one device in an ADOM, requesting only
 * SystemInterfaces fields plus the filter's query. Example: adom a and device d target
 * '/adom/a/device/d'.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	public sealed class SystemInterfacesRequest : ProxiedRequest
	{
		public SystemInterfacesRequest(
			string adom,
			string device,
			string session,
			IQueryFilter filter,
			int timeout = 60)
			: base(session, new ProxyParam(
					ApiMethod.Get,
					"/api/v2/monitor/system/interface",
					$"/adom/{adom}/device/{device}",
					filter,
					typeof(SystemInterfaces),
					timeout))
		{
		}
	}
}

/*
 * Wraps a ProxyParam in an exec call to '/sys/proxy/json', stored as 'data' beside the url; id is
 * always 1.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using Newtonsoft.Json;
	using Newtonsoft.Json.Serialization;

	[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
	public class ProxiedRequest : Request
	{
		public ProxiedRequest(string session, ProxyParam param)
			: base(ApiMethod.Exec, "/sys/proxy/json", session)
		{
			Params.Add("data", param);
		}

		public int Id => 1;
	}
}

/*
 * Requests a device vdom's SD-WAN configuration directly rather than through the proxy, and types
 * the reply data as health-check lists. Example: device d and vdom root give
 * '/pm/config/device/d/vdom/root/system/sdwan'.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Collections.Generic;

	using Newtonsoft.Json;

	public class WanProfileByDeviceData
	{
		[JsonProperty("health-check")]
		public List<WanProfileHealthCheckData> HealthCheck { get; set; }
	}

	public sealed class WanProfileByDeviceRequest : Request
	{
		public WanProfileByDeviceRequest(string device, string vdom, string session) :
			base(ApiMethod.Get, $"/pm/config/device/{device}/vdom/{vdom}/system/sdwan", session)
		{
		}
	}

	public sealed class WanProfileByDeviceResponse : Response<WanProfileByDeviceData>
	{
	}
}

/*
 * Holds one IPsec tunnel's name, type and remote gateway, with the gateway read from the JSON key
 * 'rgwy'.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Diagnostics;

	using Newtonsoft.Json;

	[DebuggerDisplay("Name: {Name} Type: {Type} GatewayIp: {GatewayIp}")]
	public sealed class VpnIpsecInterface
	{
		[JsonProperty("rgwy")]
		public string GatewayIp { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }
	}
}

/*
 * Extends proxied data with the device's typed reply, read from the 'response' key.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using Newtonsoft.Json;

	public sealed class ProxiedData<T> : ProxiedData
	{
		[JsonProperty("response")]
		public ProxiedResponse<T> Response { get; set; }
	}
}

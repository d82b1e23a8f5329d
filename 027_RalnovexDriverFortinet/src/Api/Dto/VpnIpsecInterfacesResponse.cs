/*
 * Uses a plain item type, so a name-keyed object yields one item per member.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	public class VpnIpsecInterfacesResponse : ProxiedDeviceResponse<VpnIpsecInterface>
	{
	}
}

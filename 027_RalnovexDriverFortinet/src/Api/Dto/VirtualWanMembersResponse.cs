/*
 * Types each device's results as dictionaries of members keyed by interface or member name.
 */
namespace Ralnovex.Driver.Fortinet.Api.Dto
{
	using System.Collections.Generic;

	public class VirtualWanMembersResponse : ProxiedDeviceResponse<Dictionary<string, VirtualWanMember>>
	{
	}
}
